/*
 * Notification that adds a user to the store. ValidateAndPrepare rejects it when an existing user
 * shares its Id or its login, and Process then adds it.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyUserCreated : NotifyBase
    {
        public User User { get; private set; }

        public NotifyUserCreated(User user)
        {
            User = user ?? throw new ArgumentNullException(nameof(user));
        }

        public override string ToString()
        {
            var str = JsonConvert.SerializeObject(this);
            return $"NotifyUserCreated: {str}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Id is checked before login, so a user that clashes on both is reported by Id.
            if (domainStore.Users.Any(x => x.Id == User.Id))
                throw new Exception($"Уже существует пользователь с идентификатором {User.Id}");
            if (domainStore.Users.Any(x => x.Login == User.Login))
                throw new Exception($"Уже существует пользователь с логином {User.Login}");
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Users.Add(User);
        }
    }
}
