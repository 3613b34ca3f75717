/*
 * Three values from 0 to 2, where Direct and Multiplication are aliases of Connection and Group.
 */
namespace NorraTo.Domain.Models
{
    public enum CommunicationType
    {
        Connection,
        Group,
        Conference,
        Direct = Connection,
        Multiplication = Group
    }
}
