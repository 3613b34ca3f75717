namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    /// <summary>
    /// Создание группы технической связи
    /// </summary>
    public class SynIntercomGroupCreateNotify : SynIntercomGroupNotify
    {
    }
}
