/*
 * Notification that adds a group to the store. ValidateAndPrepare throws if a group with the same
 * Id already exists, and Process then adds it.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
    public class NotifyGroupCreated : NotifyBase
    {
        public Group Group { get; private set; }

        public NotifyGroupCreated(Group group)
        {
            Group = group ?? throw new ArgumentNullException(nameof(group));
        }

        public override string ToString()
        {
            var str = JsonConvert.SerializeObject(this);
            return $"NotifyGroupCreated: {str}";
        }

        internal override void ValidateAndPrepare(DomainStore domainStore)
        {
            // Uniqueness is checked by Id only, so two groups with the same name are accepted.
            if (domainStore.Groups.Any(x => x.Id == Group.Id))
                throw new Exception($"Уже существует группа с идентификатором {Group.Id}");
        }

        internal override void Process(DomainStore domainStore)
        {
            domainStore.Groups.Add(Group);
        }
    }
}
