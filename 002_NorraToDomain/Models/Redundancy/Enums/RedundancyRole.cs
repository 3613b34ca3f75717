/*
 * Two roles: A is 0 and the default, and B is 1.
 */
namespace NorraTo.Domain.Models.Redundancy.Enums
{
    public enum RedundancyRole
    {
        A,
        B
    }
}
