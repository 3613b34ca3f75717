/*
 * Four modes numbered 1 to 4; each Bridge name is an alias that shares the value of the plain mode
 * it names.
 */
namespace NorraTo.Domain.Models
{
    public enum AbonentMode
    {
        Listener = 1,
        Speaker = 2,
        Dialog = 3,
        Mute = 4,
        BridgeSpeak = Speaker,
        BridgeHear = Listener,
        BridgeDialog = Dialog,
        BridgeMute = Mute
    }
}
