/*
 * Represents one group cell of the admin monitoring layout. It holds a list of item VMs and,
 * optionally, a domain Group whose id, upper-cased name, colour brush and title visibility it
 * mirrors. It listens to the group's Changed event so those fields follow edits. Instances come
 * only from the static factories. Items can be swapped in place between abonent and device kinds,
 * and IsEmpty is recomputed after each append.
 */
using Microsoft.Extensions.Logging;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringGroupVM : MonitoringGroupBaseVM<MonitoringItemBaseVM, Group>
    {
        private Visibility _groupTitleVisible;

        public Visibility GroupTitleVisible
        {
            get => _groupTitleVisible;
            set
            {
                if (SetProperty(ref _groupTitleVisible, value))
                    OnPropertyChanged(nameof(GroupTitleVisible));
            }
        }

        private string _groupName;
        public string GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        private SolidColorBrush _selectedColorBrush;

        public SolidColorBrush SelectedColorBrush
        {
            get => _selectedColorBrush;
            set => SetProperty(ref _selectedColorBrush, value);
        }

        protected ILogger Logger { get; }
        protected MediatR.IMediator Mediatr { get; }

        /// <summary>
        /// Protected, so callers go through CreateForGroupWithItems or CreateEmpty.
        /// </summary>
        protected AdminMonitoringGroupVM(List<MonitoringItemBaseVM> items, ILogger logger, MediatR.IMediator mediatr) : base(items)
        {
            Logger = logger;
            Mediatr = mediatr;
        }

        /// <summary>
        /// Detaches from the previous group before attaching to the new one, so a VM listens to at
        /// most one group. Null clears the bindable fields and hides the title.
        /// </summary>
        public void SetGroup(Group group)
        {
            if (Item != null)
            {
                Item.Changed.Event -= Changed_Event;
            }

            Item = group;
            if (Item != null)
            {
                Item.Changed.Event += Changed_Event;
            }

            UpdateGroupProperties(group);
        }

        private void Changed_Event(Group sender, EventArgs args)
        {
            UpdateGroupProperties(sender);
        }

        /// <summary>
        /// A null group resets every field and hides the title. Otherwise the name is shown
        /// upper-cased and the colour is converted from hex to a brush; a null colour gives a null
        /// brush.
        /// </summary>
        private void UpdateGroupProperties(Group group)
        {
            if (group == null)
            {
                GroupId = null;
                GroupName = null;
                SelectedColorBrush = null;
                GroupTitleVisible = Visibility.Hidden;
                return;
            }

            GroupId = group.Id;
            GroupName = group.Name.ToUpper();
            SelectedColorBrush = group?.Color?.ToHexColor().ToBrush();
            GroupTitleVisible = Visibility.Visible;
        }

        /// <summary>
        /// Calls SetGroup and then CheckIsEmpty, so a new VM shows its group and the emptiness of
        /// its items at once.
        /// </summary>
        public static AdminMonitoringGroupVM CreateForGroupWithItems(Group group, List<MonitoringItemBaseVM> items, MediatR.IMediator mediatr, ILogger logger)
        {
            var groupVM = new AdminMonitoringGroupVM(items, logger, mediatr);
            groupVM.SetGroup(group);
            groupVM.CheckIsEmpty();
            return groupVM;
        }

        /// <summary>
        /// Starts with one blank abonent item and no group. SetGroup and CheckIsEmpty are not
        /// called, so the group fields and IsEmpty keep the base class defaults.
        /// </summary>
        public static AdminMonitoringGroupVM CreateEmpty(MediatR.IMediator mediatr, ILogger logger)
        {
            return new AdminMonitoringGroupVM(new List<MonitoringItemBaseVM> { new AdminAbonentMonitoringItemVM(mediatr, logger) }, logger, mediatr);

        }

        public void AppendAbonentToItem(AdminAbonentMonitoringItemVM item, Abonent abonent)
        {
            item.SetDomainObject(abonent);
            CheckIsEmpty();
        }

        public void AppendDeviceToItem(AdminDeviceMonitoringItemVM item, Device device)
        {
            item.SetDomainObject(device);
            CheckIsEmpty();
        }

        /// <summary>
        /// Puts a new blank device item at the given item's position and returns it. The given item
        /// must be in Items for its slot to be found.
        /// </summary>
        public AdminDeviceMonitoringItemVM ChangeItemToDeviceItem(MonitoringItemBaseVM item)
        {
            var result = new AdminDeviceMonitoringItemVM(Logger);
            Items[Items.IndexOf(item)] = result;
            return result;
        }

        /// <summary>
        /// Same in-place swap as above, but the new item is a blank abonent item built with the
        /// mediator and logger.
        /// </summary>
        public AdminAbonentMonitoringItemVM ChangeItemToAbonentItem(MonitoringItemBaseVM item)
        {
            var result = new AdminAbonentMonitoringItemVM(Mediatr, Logger);
            Items[Items.IndexOf(item)] = result;
            return result;
        }

        /// <summary>
        /// True only when every item reports empty. A group with no items counts as empty.
        /// </summary>
        private void CheckIsEmpty()
        {
            IsEmpty = Items.All(n => n.IsEmpty());
        }
    }
}
