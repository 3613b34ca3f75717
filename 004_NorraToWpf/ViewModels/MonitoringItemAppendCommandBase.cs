/*
 * Moves a selected panel slot into a group that fits a domain object, reshaping the neighbouring
 * groups as needed. Execute works only within the row of the slot's group. It first tries to split
 * the slot out of the middle of its group, then to merge its single-slot group with both
 * neighbours, then to hand the slot to the left or right neighbour, and finally puts it into a new
 * group of its own. Subclasses decide through CanAttach and CanCombine which groups accept the
 * domain object, and AttachToDomainObject is called last on whichever group then holds the slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorraTo.Wpf.ViewModels
{
    public abstract class MonitoringItemAppendCommandBase<TDomainObject, TGroup, TItem, TDomainGroup>
        where TGroup : MonitoringGroupBaseVM<TItem, TDomainGroup> where TItem : MonitoringItemBaseVM
    {
        /// <summary>
        /// Фактические группы  
        /// </summary>
        protected ObservableCollection<TGroup> ActualGroups { get; }

        /// <summary>
        /// Выбранный item
        /// </summary>
        protected TItem SelectedItem { get; }

        /// <summary>
        /// Содержит доменный объект
        /// </summary>
        protected TDomainObject DomainObject { get; }

        /// <summary>
        /// Содержит информацию о геометрии панели контроля
        /// </summary>
        protected MonitoringGeometryVM GeometryVM { get; }

        /// <summary>
        /// Фабрика для работы с группами
        /// </summary>
        protected MonitoringGroupVMFactory<TGroup, TItem, TDomainGroup> GroupVMFactory { get; }


        public MonitoringItemAppendCommandBase(ObservableCollection<TGroup> actualGroups, TItem selectedItem, TDomainObject domainObject, MonitoringGeometryVM geometryVM, MonitoringGroupVMFactory<TGroup, TItem, TDomainGroup> groupVMFactory)
        {
            ActualGroups = actualGroups;
            SelectedItem = selectedItem;
            DomainObject = domainObject;
            GeometryVM = geometryVM;
            GroupVMFactory = groupVMFactory;
        }

        public void Execute()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // Row numbers come from slot counts, so only groups starting in the same row as the
            // slot's group are later treated as its neighbours.
            var groupsWithRowNumber = getMonitoringGroupBaseVMsWithRowNumber(GeometryVM.CountColumn).ToList();
            int rowNumber = groupsWithRowNumber.FirstOrDefault(item => item.Item2.Items.Any(m => m == SelectedItem)).Item1;
            List<TGroup> groups = groupsWithRowNumber.Where(n => n.Item1 == rowNumber).Select(n => n.Item2).ToList();
            TGroup group = groups.FirstOrDefault(item => item.Items.Any(n => n == SelectedItem));
            // Both indexes are taken before any group is changed, and they later fix where a new
            // group is inserted.
            int itemIndex = group.Items.IndexOf(SelectedItem); // индекс SelectedItem в group.Items
            int groupIndex = ActualGroups.IndexOf(group); // индекс группы
            // Tries to move the slot into the row neighbour at index; an index outside the row
            // passes null to CanAttach. On success the slot goes to the end of a left neighbour or
            // the start of a right one, then leaves its old group, which is dropped once empty.
            Func<int, bool, bool> add = (index, isToEnd) => // index - индекс группы в строке, isToEnd: true - "конец списка", false - "начало списка"
            {
                var newGroup = (index >= 0 && index < groups.Count) ? groups[index] : default(TGroup);
                if (CanAttach(newGroup, DomainObject))
                {
                    if (isToEnd)
                    {
                        newGroup.Items.Add(SelectedItem);
                    }
                    else
                    {
                        newGroup.Items.Insert(0, SelectedItem);
                    }

                    DeleteItemFromGroup(group);
                    return true;
                }

                return false;
            };
            // Split is tried first, and Combine runs only if Split declined because the ||
            // short-circuits; the neighbour steps run only when both declined.
            if (!(SplitMonitoringGroupBaseVM(group, SelectedItem, DomainObject)
                || CombineGroups(group, groups, SelectedItem, DomainObject)))
            {
                int removableGroupBaseIndex = groups.IndexOf(group);
                // A single-slot group tries its left neighbour, then its right. Otherwise a slot
                // at index 0 may only join the left neighbour, and any other slot may only join
                // the right one.
                bool result = group.Items.Count == 1 ?
                    add(removableGroupBaseIndex - 1, true) || add(removableGroupBaseIndex + 1, false)
                    : itemIndex == 0 ? add(removableGroupBaseIndex - 1, true) : add(removableGroupBaseIndex + 1, false);
                // When no neighbour took the slot, a non-empty group that cannot itself hold the
                // object loses the slot to a new group. The new group is placed before the old one
                // when the slot was first (groupIndex), else right after it (groupIndex + 1).
                // Deleting first matters for a single-slot group: that group is removed, and the
                // new group takes its old index.
                if (!result && !group.IsEmpty && !CanAttach(@group, this.DomainObject))
                {

                    TGroup newGroupVM = CreateGroupByDomainObject(this.DomainObject, new List<TItem> { this.SelectedItem });
                    int newIndex = itemIndex == 0 ? groupIndex : groupIndex + 1;
                    DeleteItemFromGroup(group);
                    ActualGroups.Insert(newIndex, newGroupVM);
                }
            }
            // Searched again because a split, a combine or a neighbour move may have put the slot
            // into a different group.
            TGroup newGroup2 = ActualGroups.FirstOrDefault(gr => gr.Items.Contains(SelectedItem));
            AttachToDomainObject(newGroup2, this.DomainObject, this.SelectedItem);
        }

        protected abstract TGroup CreateGroupByDomainObject(TDomainObject domainObject, List<TItem> items);

        /// <summary>
        /// Builds a group for the same domain group as an existing one; it is used for the left
        /// part of a split.
        /// </summary>
        protected TGroup CreateGroupByGroup(TGroup group, List<TItem> items)
        {
            return GroupVMFactory.CreateForGroupWithItems(group.Item, items);
        }

        protected abstract bool CanAttach(TGroup group, TDomainObject domainObject);

        protected abstract bool CanCombine(TGroup group, TGroup second, TDomainObject domainObject);

        protected abstract void AttachToDomainObject(TGroup group, TDomainObject domainObject, TItem item);

        /// <summary>
        /// Удалить элемент выбранной группы
        /// </summary>
        private void DeleteItemFromGroup(TGroup group)
        {
            // Removes the slot; a group left with no slots is dropped from ActualGroups as well.
            group.Items.Remove(SelectedItem);
            if (group.Items.Count == 0)
            {
                ActualGroups.Remove(group);
            }
        }

        /// <summary>
        /// Пытается объединить две группы из которых одна состоит из фильтруемого узла, а вторая может вместить этот узел
        /// </summary>
        private bool CombineGroups(TGroup group, List<TGroup> groups, MonitoringItemBaseVM row, TDomainObject abonent)
        {
            int removableGroupBaseIndex = groups.IndexOf(group);
            int indexLeftGroup = removableGroupBaseIndex - 1;
            int indexRightGroup = removableGroupBaseIndex + 1;
            // Only a group of exactly one slot that has a neighbour on each side within the row
            // qualifies.
            if (group.Items.Count != 1
                || indexLeftGroup < 0
                || groups.Count <= indexRightGroup)
            {
                return false;
            }

            var leftMonitoringGroupBaseVM = groups[indexLeftGroup];
            var rightMonitoringGroupBaseVM = groups[indexRightGroup];

            // On success the slot and the right neighbour's items are appended to the left
            // neighbour, with Union dropping duplicates. The slot's group and the right neighbour
            // then leave ActualGroups, so three groups become one.
            if (CanCombine(leftMonitoringGroupBaseVM, rightMonitoringGroupBaseVM, abonent))
            {
                group.Items.Union(rightMonitoringGroupBaseVM.Items).ToList()
                    .ForEach(item => leftMonitoringGroupBaseVM.Items.Add(item));
                ActualGroups.Remove(group);
                ActualGroups.Remove(rightMonitoringGroupBaseVM);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Разбивает группу, выделяя элемент в отдельную группу
        /// </summary>
        private bool SplitMonitoringGroupBaseVM(TGroup group, TItem row, TDomainObject abonent)
        {
            int itemIndex = group.Items.IndexOf(row);
            // A slot at either end, or a group that already accepts the object, is left to the
            // later steps.
            if (itemIndex == 0 || itemIndex == group.Items.Count - 1 || CanAttach(group, abonent))
            {
                return false;
            }

            // Example: group [a, b, c, d] with slot c at index 2 gives a new left group [a, b] for
            // the same domain group and a new group [c] for the object, while the original keeps
            // [d]. The inserts at the recorded index push the original two places right, so the
            // order stays left part, slot, remainder.
            int monitoringGroupBaseVMIndex = ActualGroups.IndexOf(group);
            TGroup leftGroup = CreateGroupByGroup(group, group.Items.Take(itemIndex).ToList());
            TGroup newGroupVM = CreateGroupByDomainObject(abonent, new List<TItem> { row });
            group.Items.Intersect(leftGroup.Items).ToList().ForEach(item => group.Items.Remove(item));
            group.Items.Remove(row);
            ActualGroups.Insert(monitoringGroupBaseVMIndex, leftGroup);
            ActualGroups.Insert(monitoringGroupBaseVMIndex + 1, newGroupVM);
            return true;
        }

        /// <summary>
        /// Получает группы с соответствующим номером строки
        /// </summary>
        private IEnumerable<(int rowNumber, TGroup monitoringGroupBaseVM)> getMonitoringGroupBaseVMsWithRowNumber(int colCount)
        {
            // Each group gets the row in which it starts: the row advances once the running slot
            // count reaches colCount, and then the count restarts. Example with colCount 4 and
            // group sizes 2, 2, 3, 1: rows 0, 0, 1, 1. The selector mutates captured counters, so
            // it must be enumerated once, as Execute does with ToList.
            int n = 0;
            int rowNumber = 0;
            return ActualGroups.Select(group =>
            {
                if (n >= colCount)
                {
                    rowNumber++;
                    n = 0;
                }
                n += group.Items.Count;
                return (rowNumber, group);
            });
        }
    }
}
