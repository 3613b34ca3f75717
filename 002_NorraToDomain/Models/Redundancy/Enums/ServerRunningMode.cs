/*
 * Three modes from 0 to 2, where a new value defaults to Offline.
 */
namespace NorraTo.Domain.Models.Redundancy.Enums
{
    public enum ServerRunningMode
    {
        Offline,
        Standalone,
        Redundancy
    }
}
