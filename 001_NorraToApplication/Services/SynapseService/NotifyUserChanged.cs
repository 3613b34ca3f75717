/*
 * Notification that updates an existing user, found by Id, with the incoming login, role and
 * password. It is rejected if another user already has that login.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	public class NotifyUserChanged : NotifyBase
	{
        public User User { get; private set; }

		private User _userForChange;

		public NotifyUserChanged(User user)
		{
			User = user ?? throw new ArgumentNullException(nameof(user));
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyUserChanged: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			_userForChange = domainStore.Users.GetById(User.Id);
			// The user's own Id is excluded, so keeping the same login passes; for example, user 5
			// taking a login held by user 7 throws.
			if (domainStore.Users.Any(u=>u.Id!=User.Id && u.Login == User.Login))
				throw new Exception($"Уже существует пользователь с логином");
		}

		internal override void Process(DomainStore domainStore)
		{
            // The login, role and password changes all run in one StartAccamulate scope.
            using (_userForChange.Changed.StartAccamulate())
            {
                _userForChange.Update(User.Login, User.Role);
                _userForChange.ChangePassword(User.Password);//если не изменился, то и не вызовется событие Changed
            }
		}
	}
}
