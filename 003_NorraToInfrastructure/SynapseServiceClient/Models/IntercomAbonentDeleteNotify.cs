namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Удаление интеркомного абонента
    /// </summary>
    public class IntercomAbonentDeleteNotify : IntercomAbonentNotify
    {
    }
}
