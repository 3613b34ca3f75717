/*
 * Builds admin group VMs for the generic monitoring code, passing on the logger and mediator held
 * by the base factory. CreateForGroupByVMWithItems takes only the domain group from an existing VM
 * and pairs it with the given items.
 */
using Microsoft.Extensions.Logging;
using NorraTo.Domain.Models;
using System.Collections.Generic;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminMonitoringGroupVMFactory : MonitoringGroupVMFactory<AdminMonitoringGroupVM, MonitoringItemBaseVM, Group>
    {
        public AdminMonitoringGroupVMFactory(ILogger logger, MediatR.IMediator mediatr) : base(logger, mediatr)
        {
        }

        /// <summary>
        /// Each empty group starts with one blank abonent item.
        /// </summary>
        public override AdminMonitoringGroupVM CreateEmpty()
        {
            return AdminMonitoringGroupVM.CreateEmpty(Mediatr, Logger);
        }

        public override AdminMonitoringGroupVM CreateForGroupByVMWithItems(AdminMonitoringGroupVM group, List<MonitoringItemBaseVM> items)
        {
            return AdminMonitoringGroupVM.CreateForGroupWithItems(group.Item, items, Mediatr, Logger);

        }

        public override AdminMonitoringGroupVM CreateForGroupWithItems(Group group, List<MonitoringItemBaseVM> items)
        {
            return AdminMonitoringGroupVM.CreateForGroupWithItems(group, items, Mediatr, Logger);
        }
    }
}
