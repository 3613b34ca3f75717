/*
 * Device kinds with explicit values 0 to 5, where None, at zero, is the default.
 */
namespace NorraTo.Domain.Models
{
    public enum DeviceTypes
    {
        None = 0,
        TR804 = 1,
        Desktop = 2,
        TR801 = 3,
        TR803 = 4,
        TR812 = 5
    }
}
