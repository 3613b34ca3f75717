/*
 * Modes from 0 to 6, where Off, None and Disabled are three names for zero.
 */
namespace NorraTo.Domain.Models
{
    public enum OperatorToAbonentMode
    {
        Off = 0,
        None = Off,
        Disabled = Off,
        Listen = 1,
        Dialog = 2,
        AbonentListen = 3,
        ServerListen = 4,
        ServerDialog = 5,
        MixDialog = 6
    }
}
