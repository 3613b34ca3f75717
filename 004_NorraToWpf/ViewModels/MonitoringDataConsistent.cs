/*
 * Brings the group collection in line with the slot count of the panel geometry and reports the
 * slots it drops. Execute compares the geometry's item count with the items held across all
 * groups. When slots are missing, it appends empty groups from the factory. Otherwise it walks the
 * groups in order, drops those lying wholly past the limit and trims the one that straddles it.
 * The collection is changed in place, so callers see the new layout through the same
 * ObservableCollection, and the returned items let them clean up abonents that left the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.UseCases.Abonents.Commands;

namespace NorraTo.Wpf.ViewModels
{
    public class MonitoringDataConsistent<TGroup, TItem>
        where TGroup : MonitoringGroupBaseVM<TItem, Domain.Models.Group> 
        where TItem : MonitoringItemBaseVM
    {
        /// <summary>
        /// Фактические группы  
        /// </summary>
        protected ObservableCollection<TGroup> ActualGroups { get; }

        /// <summary>
        /// Содержит информацию о геометрии панели контроля
        /// </summary>
        protected MonitoringGeometryVM GeometryVM { get; }

        /// <summary>
        /// Mediator для работы с CQRS
        /// </summary>
        protected IMediator Mediatr { get; }

        /// <summary>
        /// Выводит логи приложения
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Фабрика для работы с группами
        /// </summary>
        protected MonitoringGroupVMFactory<TGroup, TItem, Domain.Models.Group> GroupVMFactory { get; }

        public MonitoringDataConsistent(
            ObservableCollection<TGroup> actualGroups, 
            MonitoringGeometryVM geometryVM, 
            IMediator mediatr, 
            ILogger logger,
            MonitoringGroupVMFactory<TGroup, TItem, Domain.Models.Group> groupVMFactory)
        {
            ActualGroups = actualGroups;
            GeometryVM = geometryVM;
            Mediatr = mediatr;
            Logger = logger;
            GroupVMFactory = groupVMFactory;
        }

        /// <summary>
        /// Приводит данные к консистентному виду 
        /// т.е. в соответствие геометрии панели и действующему состоянию
        /// </summary>
        /// <returns>Избыточные элементы</returns>
        public List<TItem> Execute()
        {
            int newCount = GeometryVM.CountItem;
            int actualCount = ActualGroups.Sum(gr => gr.Items.Count);
            int deltaCount = newCount - actualCount;

            // Growing case: one empty group is appended at the end for each missing slot, and
            // nothing is dropped, so the result is an empty list.
            if (deltaCount > 0)
            {
                GetEmptyGroups(deltaCount).
                    ForEach(gr => ActualGroups.Add(gr));
                return new List<TItem>();
            }

            // Each group gets a 1-based inclusive range of slot positions. ToList runs the
            // selector once, so the captured counter n is not advanced again by a second
            // enumeration. Example: group sizes 3, 4, 2 give ranges 1-3, 4-7, 8-9.
            int n = 1;
            var actualGroupsSumm = ActualGroups.Select(gr =>
            {
                var groupRange = new
                {
                    begin = n,
                    end = (n + gr.Items.Count) - 1,
                    gr,
                };
                n = n + gr.Items.Count;
                return groupRange;
            }).ToList();

            // With newCount 5 and ranges 1-3, 4-7, 8-9, the group at 8-9 starts past the limit and
            // is dropped whole. The group at 4-7 contains position 5 and ends after it, so it is
            // the one to trim. A group ending exactly at newCount is left alone, and when
            // deltaCount is zero neither set has members.
            var removeGroups = actualGroupsSumm.Where(group => group.begin > newCount).ToList();
            TGroup splitgroup = null;
            var splitGroupRange = actualGroupsSumm.FirstOrDefault(
                group => group.begin <= newCount && group.end > newCount);
            if (splitGroupRange != null)
            {
                splitgroup = splitGroupRange.gr;
            }

            removeGroups.ForEach(item => ActualGroups.Remove(item.gr));
            var removeItems = removeGroups.SelectMany(gr => gr.gr.Items).ToList();

            if (splitgroup != null)
            {
                // Keeps positions begin..newCount. For range 4-7 and newCount 5, delta is 1, so
                // Skip(2) removes the items at positions 6 and 7.
                var delta = newCount - splitGroupRange.begin;
                var removeSubItems = splitgroup.Items.Skip(delta + 1).ToList();
                removeSubItems.ForEach(item => splitgroup.Items.Remove(item));
                removeItems.AddRange(removeSubItems);
            }

            return removeItems;
        }

        /// <summary>
        /// Returns count new empty groups from the factory; a count of zero gives an empty list.
        /// </summary>
        public List<TGroup> GetEmptyGroups(int count)
        {
            var result = new List<TGroup>();
            while (count != 0)
            {
                result.Add(GroupVMFactory.CreateEmpty());
                count--;
            }
            return result;
        }
    }
}
