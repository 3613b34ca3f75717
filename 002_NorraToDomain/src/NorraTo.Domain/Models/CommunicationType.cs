namespace NorraTo.Domain.Models
{
    public enum CommunicationType
    {
        Connection,
        Group,
        Conference
    }
}
