/*
 * Four states from 0 to 3, where Available aliases Connected and the default is Disconnected.
 */
namespace NorraTo.Domain.Models
{
    public enum DeviceState
    {
        Disconnected,
        Connected,
        NotConfigured,
        Unknown,
        Available = Connected
    }
}
