/*
 * Coordinates changes to the admin monitoring layout. ReBuildGroups flattens every group's items
 * and re-places each domain object through the abonent and device append commands, which may
 * attach it to or combine it with groups built earlier. Placing an abonent over a different one
 * first resets the displaced abonent's modes through the mediator. The class also runs the
 * geometry consistency pass, resets modes for all abonents and produces empty groups.
 */
using NorraTo.Domain.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringGroupsRebuilder
    {
        protected MediatR.IMediator Mediatr { get; }
        protected Microsoft.Extensions.Logging.ILogger<AdminMonitoringVM> Logger { get; }
        protected AdminMonitoringGroupVMFactory AdminMonitoringGroupVMFactory { get; }


        public AdminMonitoringGroupsRebuilder(
            MediatR.IMediator mediatr,
            Microsoft.Extensions.Logging.ILogger<AdminMonitoringVM> logger,
            AdminMonitoringGroupVMFactory adminMonitoringGroupVMFactory)
        {
            Mediatr = mediatr;
            Logger = logger;
            AdminMonitoringGroupVMFactory = adminMonitoringGroupVMFactory;
        }

        /// <summary>
        /// Reads the input groups without changing them and returns a fresh collection. Each item,
        /// in order, first gets its own group holding a new blank item of the same kind, and then
        /// its domain object is appended to that blank item. Items that are not abonent items take
        /// the device path.
        /// </summary>
        public async Task<ObservableCollection<AdminMonitoringGroupVM>> ReBuildGroups(ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringGeometryVM geometryVM)
        {
            ObservableCollection<AdminMonitoringGroupVM> result = new ObservableCollection<AdminMonitoringGroupVM>();
            var items = actualGroups.SelectMany(group => group.Items).ToList();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.GetType() == typeof(AdminAbonentMonitoringItemVM))
                {
                    var abonentItem = new AdminAbonentMonitoringItemVM(Mediatr, Logger);
                    result.Add(AdminMonitoringGroupVMFactory.CreateForGroupWithItems(group: null, items: new List<MonitoringItemBaseVM> { abonentItem }));
                    // Awaited one at a time, so each append sees the groups that earlier items
                    // produced.
                    await AppendAbonentToItem(result, abonentItem, (item as AdminAbonentMonitoringItemVM).DomainObject, geometryVM);
                    continue;
                }

                var deviceItem = new AdminDeviceMonitoringItemVM(Logger);
                result.Add(AdminMonitoringGroupVMFactory.CreateForGroupWithItems(group: null, items: new List<MonitoringItemBaseVM> { deviceItem }));
                AppendDeviceToItem(result, deviceItem, (item as AdminDeviceMonitoringItemVM).DomainObject, geometryVM);
            }
            return result;
        }

        /// <summary>
        /// If the slot already shows a different abonent, that abonent's modes are reset as before
        /// deletion, across all abonent items in the groups. Only after that is the new abonent
        /// placed. An empty slot, or the same abonent, skips the reset.
        /// </summary>
        public async Task AppendAbonentToItem(ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringItemBaseVM item, Abonent abonent, MonitoringGeometryVM geometryVM, bool showNotification = true)
        {
            if (!item.IsEmpty() && !item.IsEqualDomainObject(abonent) && item is AdminAbonentMonitoringItemVM)
            {
                var items = actualGroups.SelectMany(gr => gr.Items).OfType<AdminAbonentMonitoringItemVM>().ToList();
                var abonentToReset = (item as AdminAbonentMonitoringItemVM).DomainObject;
                await new MonitoringResetModesAbonent<AdminAbonentMonitoringItemVM>(Mediatr).Execute(abonentToReset, items, isBeforeDelete: true);
            }

            new AdminMonitoringAbonentItemAppendCommand(actualGroups, item, abonent, geometryVM, AdminMonitoringGroupVMFactory).Execute();
        }

        public void AppendDeviceToItem(ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringItemBaseVM item, Device device, MonitoringGeometryVM geometryVM, bool showNotification = true)
        {
            new AdminMonitoringDeviceItemAppendCommand(actualGroups, item, device, geometryVM, AdminMonitoringGroupVMFactory).Execute();
        }

        /// <summary>
        /// The consistency pass returns the items it changed. Modes are then reset only for the
        /// abonent items among them, with the flag false.
        /// </summary>
        public async Task DataConsistentForGeometry(ObservableCollection<AdminMonitoringGroupVM> actualGroups, MonitoringGeometryVM geometryVM)
        {
            var itemsToChange = new MonitoringDataConsistent<AdminMonitoringGroupVM, MonitoringItemBaseVM>(actualGroups, geometryVM, Mediatr, Logger, new AdminMonitoringGroupVMFactory(Logger, Mediatr)).Execute();

            await new MonitoringResetModesAbonent<AdminAbonentMonitoringItemVM>(Mediatr).Execute(itemsToChange.OfType<AdminAbonentMonitoringItemVM>().ToList(), false);
        }
        /// <summary>
        /// Resets the modes of every abonent item in all groups in one call, with the flag true.
        /// </summary>
        public async Task ResetModesForAbonents(ObservableCollection<AdminMonitoringGroupVM> list)
        {
            var items = list.SelectMany(gr => gr.Items).OfType<AdminAbonentMonitoringItemVM>().ToList();
            await new MonitoringResetModesAbonent<AdminAbonentMonitoringItemVM>(Mediatr).Execute(items, true);
        }

        /// <summary>
        /// Returns count new empty groups, each holding one blank abonent item. A count of zero
        /// gives an empty list.
        /// </summary>
        public List<AdminMonitoringGroupVM> GetEmptyGroups(int count)
        {
            var result = new List<AdminMonitoringGroupVM>();
            for (; count != 0; count--)
            {
                result.Add(AdminMonitoringGroupVM.CreateEmpty(Mediatr, Logger));
            }
            return result;
        }
    }
}
