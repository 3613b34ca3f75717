/*
 * Adapts the base append command to abonents. Group VMs are matched by group id to decide whether
 * an abonent may join an existing group VM or two group VMs may be combined, and new group VMs are
 * built from the abonent's group through the factory.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Команда добавления клиента на схему
    /// </summary>
    public class OperatorMonitoringItemAppendCommand : MonitoringItemAppendCommandBase<Abonent, OperatorMonitoringGroupVM, OperatorMonitoringItemVM, Group>
    {
        public OperatorMonitoringItemAppendCommand(
            ObservableCollection<OperatorMonitoringGroupVM> actualGroups, 
            OperatorMonitoringItemVM selectedItem, 
            Abonent abonent, 
            MonitoringGeometryVM geometryVM, 
            OperatorMonitoringGroupVMFactory operatorMonitoringGroupVMFactory) : base(actualGroups, selectedItem, abonent, geometryVM, operatorMonitoringGroupVMFactory)
        {
        }

        /// <summary>
        /// The group is set first so the VM follows the abonent's group, and an abonent without one
        /// clears and hides the title. Assigning the abonent to the item then recomputes IsEmpty.
        /// </summary>
        protected override void AttachToDomainObject(OperatorMonitoringGroupVM group, Abonent domainObject, OperatorMonitoringItemVM item)
        {
            group.SetGroup(domainObject?.Group);
            group.AppendAbonentToItem(item, domainObject);
        }

        /// <summary>
        /// The non-null GroupId check stops an ungrouped abonent from attaching to a groupless VM,
        /// where both ids would be null. For example, GroupId 5 with abonent group 5 gives true,
        /// and an abonent with no group gives false.
        /// </summary>
        protected override bool CanAttach(OperatorMonitoringGroupVM group, Abonent domainObject)
            => group != null && group.GroupId != null && group.GroupId == domainObject?.Group?.Id;

        /// <summary>
        /// Both VMs and the abonent must share one group id, and an abonent with no group blocks
        /// combining.
        /// </summary>
        protected override bool CanCombine(OperatorMonitoringGroupVM left, OperatorMonitoringGroupVM right, Abonent domainObject)
            => domainObject?.Group != null
            && left.GroupId == right.GroupId
            && domainObject.Group.Id == left.GroupId;
        
        /// <summary>
        /// For an abonent without a group this yields a VM with no group, null properties and a
        /// hidden title.
        /// </summary>
        protected override OperatorMonitoringGroupVM CreateGroupByDomainObject(Abonent domainObject, List<OperatorMonitoringItemVM> items)
            => GroupVMFactory.CreateForGroupWithItems(domainObject?.Group, items);
    }
}
