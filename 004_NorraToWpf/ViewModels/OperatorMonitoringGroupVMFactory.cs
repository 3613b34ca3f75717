/*
 * Supplies operator monitoring group VMs to the shared base factory, sending each creation to the
 * static constructors of OperatorMonitoringGroupVM and passing the logger and mediator only to the
 * empty variant.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Фабрика, создающая VM'ы групп
    /// </summary>
    public class OperatorMonitoringGroupVMFactory : MonitoringGroupVMFactory<OperatorMonitoringGroupVM, OperatorMonitoringItemVM, Group>
    {
        public OperatorMonitoringGroupVMFactory(ILogger logger, IMediator mediatr) : base(logger, mediatr)
        {
        }

        public override OperatorMonitoringGroupVM CreateEmpty()
            => OperatorMonitoringGroupVM.CreateEmpty(Mediatr, Logger);

        /// <summary>
        /// Builds a new VM from the Group that an existing VM holds, paired with a new item list;
        /// the existing VM itself is not reused.
        /// </summary>
        public override OperatorMonitoringGroupVM CreateForGroupByVMWithItems(OperatorMonitoringGroupVM group, List<OperatorMonitoringItemVM> items)
            => OperatorMonitoringGroupVM.CreateForGroupWithItems(group.Item, items);

        public override OperatorMonitoringGroupVM CreateForGroupWithItems(Group group, List<OperatorMonitoringItemVM> items)
            => OperatorMonitoringGroupVM.CreateForGroupWithItems(group, items);
    }
}
