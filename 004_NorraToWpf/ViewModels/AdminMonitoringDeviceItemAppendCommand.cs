/*
 * Extends the generic monitoring append command so that a device can be attached to an admin
 * monitoring group. A device may join a group only if the group is empty or holds exactly one item
 * that is already a device item. Attaching first has the group convert any other item into a
 * device item. Device groups are never combined, and new groups come from the group factory with
 * no domain group.
 */
using NorraTo.Domain.Models;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringDeviceItemAppendCommand : MonitoringItemAppendCommandBase<Device, AdminMonitoringGroupVM, MonitoringItemBaseVM, Group>
    {
        public AdminMonitoringDeviceItemAppendCommand(System.Collections.ObjectModel.ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringItemBaseVM selectedItem, Device device, MonitoringGeometryVM geometryVM, AdminMonitoringGroupVMFactory adminMonitoringGroupVMFactory)
            : base(actualGroups, selectedItem, device, geometryVM, adminMonitoringGroupVMFactory)
        {
        }

        protected override void AttachToDomainObject(AdminMonitoringGroupVM group, Device domainObject, MonitoringItemBaseVM item)
        {
            // The check compares exact runtime types, so an instance of any subclass of
            // AdminDeviceMonitoringItemVM is also handed to the group for conversion.
            if (item.GetType() != typeof(AdminDeviceMonitoringItemVM))
            {
                item = group.ChangeItemToDeviceItem(item);
            }

            group.AppendDeviceToItem(item as AdminDeviceMonitoringItemVM, domainObject);
        }

        protected override bool CanAttach(AdminMonitoringGroupVM group, Device domainObject)
        {
            if (group == null)
            {
                return false;
            }
            // A group with one device item accepts the device. A group with two device items, or
            // with one item of another type, rejects it. A null device is always rejected.
            return domainObject != null && (group.IsEmpty || (
                AllItemsTypeOf(group, typeof(AdminDeviceMonitoringItemVM))
                && group.Items.Count == 1));
        }

        protected override bool CanCombine(AdminMonitoringGroupVM left, AdminMonitoringGroupVM right, Device domainObject)
        {
            return false;
        }

        protected override AdminMonitoringGroupVM CreateGroupByDomainObject(Device domainObject, List<MonitoringItemBaseVM> items)
        {
            // The domain group argument is null, so the new group is built only from the given
            // items.
            return GroupVMFactory.CreateForGroupWithItems(null, items);
        }

        private bool AllItemsTypeOf(AdminMonitoringGroupVM groupVM, System.Type type)
        {
            return groupVM.Items.All(item => item.GetType() == type);
        }
    }
}
