namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Изменение интеркомного абонента
    /// </summary>
    public class IntercomAbonentChangeNotify : IntercomAbonentNotify
    {
    }
}
