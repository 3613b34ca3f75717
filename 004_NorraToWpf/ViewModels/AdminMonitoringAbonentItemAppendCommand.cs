/*
 * Supplies the abonent-specific hooks that the base append command uses to place an abonent into
 * the admin monitoring groups. A group can hold the abonent only if it is empty or contains
 * abonent items alone, has a GroupId, and that id equals the abonent's group id. Two groups merge
 * under the same type and id rule. Items of another type are replaced in place by abonent items
 * before the abonent is stored.
 */
using Microsoft.Extensions.Logging;
using NorraTo.Domain.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringAbonentItemAppendCommand : MonitoringItemAppendCommandBase<Abonent, AdminMonitoringGroupVM, MonitoringItemBaseVM, Group>
    {
        public AdminMonitoringAbonentItemAppendCommand(ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringItemBaseVM selectedItem, Abonent abonent, MonitoringGeometryVM geometryVM, AdminMonitoringGroupVMFactory adminMonitoringGroupVMFactory) : base(actualGroups, selectedItem, abonent, geometryVM, adminMonitoringGroupVMFactory)
        {
        }

        /// <summary>
        /// Binds the group VM to the abonent's group first. If the target item is of another kind,
        /// such as a device item, it is swapped in place for a fresh abonent item. The abonent is
        /// then stored, which also recomputes the group's IsEmpty.
        /// </summary>
        protected override void AttachToDomainObject(AdminMonitoringGroupVM group, Abonent domainObject, MonitoringItemBaseVM item)
        {
            group.SetGroup(domainObject?.Group);
            if (item.GetType() != typeof(AdminAbonentMonitoringItemVM))
            {
                item = group.ChangeItemToAbonentItem(item);
            }
            group.AppendAbonentToItem((AdminAbonentMonitoringItemVM)item, domainObject);
        }

        /// <summary>
        /// A null group, a null abonent or a group without a GroupId never attaches, even when the
        /// group is empty.
        /// </summary>
        protected override bool CanAttach(AdminMonitoringGroupVM group, Abonent domainObject)
        {
            if (group == null)
                return false;

            if (domainObject != null)
            {
                if ((group.IsEmpty || AllItemsTypeOf(group, typeof(AdminAbonentMonitoringItemVM))) && group?.GroupId != null)
                {
                    return group.GroupId == domainObject?.Group?.Id;
                }
            }
            return false;
        }

        /// <summary>
        /// Both groups must hold abonent items alone and share a GroupId, and that id must be the
        /// abonent's group id. An abonent without a group blocks the merge.
        /// </summary>
        protected override bool CanCombine(AdminMonitoringGroupVM left, AdminMonitoringGroupVM right, Abonent domainObject)
        {
            if (AllItemsTypeOf(left, typeof(AdminAbonentMonitoringItemVM)) && AllItemsTypeOf(right, typeof(AdminAbonentMonitoringItemVM)))
            {
                if (domainObject != null && domainObject?.Group != null && left.GroupId == right.GroupId)
                {
                    return domainObject.Group.Id == left.GroupId;
                }
            }
            return false;
        }

        /// <summary>
        /// A null abonent yields a group VM with no domain group.
        /// </summary>
        protected override AdminMonitoringGroupVM CreateGroupByDomainObject(Abonent domainObject, List<MonitoringItemBaseVM> items)
        {
            return GroupVMFactory.CreateForGroupWithItems(domainObject != null ? domainObject?.Group : null, items);
        }

        /// <summary>
        /// A group with no items counts as all of the given type, because All returns true on an
        /// empty sequence.
        /// </summary>
        private bool AllItemsTypeOf(AdminMonitoringGroupVM groupVM, Type type)
        {
            return groupVM.Items.All(item => item.GetType() == type);
        }
    }
}
