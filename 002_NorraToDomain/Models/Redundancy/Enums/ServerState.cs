/*
 * Three states from 0 to 2, where Inactive is the default value.
 */
namespace NorraTo.Domain.Models.Redundancy.Enums
{
    public enum ServerState
    {
        Inactive,
        Standby,
        Active
    }
}
