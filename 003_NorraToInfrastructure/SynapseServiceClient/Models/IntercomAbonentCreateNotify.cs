namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Создание интеркомного абонента
    /// </summary>
    public class IntercomAbonentCreateNotify : IntercomAbonentNotify
    {
    }
}
