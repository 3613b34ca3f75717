/*
 * One group entry made of an abonent id and its kind, both settable and unvalidated.
 */
namespace NorraTo.Domain.Models
{
    public class SynIntercomGroupAbonent
    {
        public string AbonentId { get; set; }
        public SynIntercomAbonentTypes Type { get; set; }
        public SynIntercomGroupAbonent(string id, SynIntercomAbonentTypes abonentType)
        {
            AbonentId = id;
            Type = abonentType;
        }
    }
}
