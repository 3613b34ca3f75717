/*
 * Item view model carrying a domain object, with an abstract SetDomainObject for subclasses.
 */
namespace NorraTo.Wpf.ViewModels
{
    public abstract class MonitoringItemBaseVM<TDomainObject> : MonitoringItemBaseVM
    {
        public TDomainObject DomainObject { get; set; }

        public abstract void SetDomainObject(TDomainObject domainObject);
    }
}
