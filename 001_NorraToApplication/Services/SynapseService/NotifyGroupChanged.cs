/*
 * Notification that updates an existing group, found by Id in ValidateAndPrepare, with the
 * incoming group's name and color.
 */
using Newtonsoft.Json;
using System;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Событие от устройства - изменена группа
	/// </summary>
	public class NotifyGroupChanged : NotifyBase
	{
        public Group Group { get; private set; }

        private Group _groupForChange;

        public NotifyGroupChanged(Group group)
		{
			Group = group ?? throw new ArgumentNullException(nameof(group));
		}

		public override string ToString()
		{
			var str = JsonConvert.SerializeObject(this);
			return $"NotifyGroupChanged: {str}";
		}

		internal override void ValidateAndPrepare(DomainStore domainStore)
		{
			_groupForChange = domainStore.Groups.GetById(Group.Id);
		}

		internal override void Process(DomainStore domainStore)
		{
            // Only Name and Color are copied from the incoming group.
            _groupForChange.Update(Group.Name, Group.Color);
        }
	}
}
