namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Изменение группы технической связи
    /// </summary>
    public class SynIntercomGroupChangeNotify : SynIntercomGroupNotify
    {
    }
}
