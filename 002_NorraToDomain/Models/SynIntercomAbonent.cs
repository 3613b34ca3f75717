/*
 * Pairs an abonent Id with one of three kinds (Abonent, Group or GatewayChannel), and validates
 * neither the Id nor the kind.
 */
namespace NorraTo.Domain.Models
{
    public enum SynIntercomAbonentTypes
    {
        Abonent,
        Group,
        GatewayChannel
    }

    public class SynIntercomAbonent
    {
        public string Id { get; set; }
        public SynIntercomAbonentTypes Type { get; set; }

        public SynIntercomAbonent(string id, SynIntercomAbonentTypes abonentType)
        {
            Id = id;
            Type = abonentType;
        }
    }
}
