/*
 * View model for one group block in operator monitoring. It holds a list of item VMs and a domain
 * Group, and copies the group's id, name, tooltip, colour brush and title visibility into bindable
 * properties. SetGroup subscribes to the group's Changed event, so later edits refresh those
 * properties through UpdateGroupProperties, the same path used at assignment. A null group clears
 * the properties and hides the title. The constructor is protected, so instances come from the
 * static factories, and IsEmpty is recomputed each time a group is built with items or an abonent
 * is assigned to an item.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    public class OperatorMonitoringGroupVM : MonitoringGroupBaseVM<OperatorMonitoringItemVM, Group>
    {
        #region Поля

        private Visibility _groupTitleVisible;
        private string _groupName;
        private string _toolTipGroupName;
        private SolidColorBrush _selectedColorBrush;

        #endregion

        #region Публичные свойства

        /// <summary>
        /// Видимость групповой области
        /// </summary>
        public Visibility GroupTitleVisible
        {
            get => _groupTitleVisible;
            set
            {
                if (SetProperty(ref _groupTitleVisible, value)) 
                    OnPropertyChanged("GroupTitleVisible");
            }
        }

        /// <summary>
        /// Имя/номер группы
        /// </summary>
        public string GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        /// <summary>
        /// Наименование группы. Применяется при ховере
        /// </summary>
        public string ToolTipGroupName
        {
            get => _toolTipGroupName;
            set => SetProperty(ref _toolTipGroupName, value);
        }

        /// <summary>
        /// Кисть цвета группы
        /// </summary>
        public SolidColorBrush SelectedColorBrush
        {
            get => _selectedColorBrush;
            set => SetProperty(ref _selectedColorBrush, value);
        }
        #endregion

        /// <summary>
        /// The item list goes straight to the base class; callers use CreateForGroupWithItems or
        /// CreateEmpty instead.
        /// </summary>
        protected OperatorMonitoringGroupVM(List<OperatorMonitoringItemVM> items) : base(items)
        {
        }

        /// <summary>
        /// The handler is removed from the previous group before the swap; without that, a replaced
        /// group would keep overwriting this VM's properties whenever it changed. Passing null
        /// detaches the group and clears the display.
        /// </summary>
        public void SetGroup(Group group)
        {
            if (Item != null)
                Item.Changed.Event -= Changed_Event;
            Item = group;
            if (Item != null)
                Item.Changed.Event += Changed_Event;
            UpdateGroupProperties(group);
        }

        #region Приватные методы

        /// <summary>
        /// Обработчик изменения свойств группы
        /// </summary>
        private void Changed_Event(Group sender, EventArgs args) => UpdateGroupProperties(sender);

        /// <summary>
        /// Обновить свойства
        /// </summary>
        private void UpdateGroupProperties(Group group)
        {
            if (group == null)
            {
                GroupId = null;
                GroupName = null;
                ToolTipGroupName = null;
                SelectedColorBrush = null;
                GroupTitleVisible = Visibility.Hidden;
                return;
            }
            
            GroupId = group.Id;
            // The title shows the name upper-cased, while the tooltip keeps it as entered, e.g.
            // "North" becomes "NORTH".
            GroupName = group.Name.ToUpper();
            ToolTipGroupName = group.Name;
            // A group without a colour gets a null brush rather than a default one.
            SelectedColorBrush = group?.Color.HasValue == true ? group.Color.ToHexColor().ToBrush() : null;
            GroupTitleVisible = Visibility.Visible;
        }

        #endregion

        #region Публичные методы

        public static OperatorMonitoringGroupVM CreateForGroupWithItems(Group group, List<OperatorMonitoringItemVM> items)
        {
            var retVal = new OperatorMonitoringGroupVM(items);
            retVal.SetGroup(group);
            retVal.CheckIsEmpty();
            return retVal;
        }

        /// <summary>
        /// Starts with a single blank item that has no abonent; the collection initializer adds to
        /// the existing Items collection rather than assigning a new one.
        /// </summary>
        public static OperatorMonitoringGroupVM CreateEmpty(IMediator mediatr, ILogger logger)
            => new OperatorMonitoringGroupVM(null)
            {
                Items = { new OperatorMonitoringItemVM(mediatr, logger) }
            };
        
        public void AppendAbonentToItem(OperatorMonitoringItemVM item, Abonent abonent)
        {
            item.SetDomainObject(abonent);
            CheckIsEmpty();
        }
        
        private void CheckIsEmpty()
        {
            // All returns true for an empty list as well, so a group with no items counts as
            // empty; a single item holding a domain object makes it non-empty.
            IsEmpty = Items.All(n => n.DomainObject == null);
        }

        #endregion
    }
}
