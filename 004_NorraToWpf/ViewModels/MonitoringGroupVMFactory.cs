/*
 * Abstract factory through which panel code creates group view models: empty ones, or ones holding
 * given items for either a view-model group or a domain group. Logger and Mediatr are kept for
 * subclasses.
 */
using System.Collections.Generic;
using MediatR;
using Microsoft.Extensions.Logging;

namespace NorraTo.Wpf.ViewModels
{
    public abstract class MonitoringGroupVMFactory<TGroup, TItem, TDomainGroup>
        where TGroup : MonitoringGroupBaseVM<TItem, TDomainGroup>
        where TItem : MonitoringItemBaseVM
    {
        public abstract TGroup CreateEmpty();

        public abstract TGroup CreateForGroupByVMWithItems(TGroup group, List<TItem> items);

        public abstract TGroup CreateForGroupWithItems(TDomainGroup group, List<TItem> items);

        protected ILogger Logger { get; }
        protected IMediator Mediatr { get; }

        public MonitoringGroupVMFactory(ILogger logger, IMediator mediatr)
        {
            Logger = logger;
            Mediatr = mediatr;
        }
    }
}
