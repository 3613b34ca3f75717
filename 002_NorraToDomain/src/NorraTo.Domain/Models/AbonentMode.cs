namespace NorraTo.Domain.Models
{
    public enum AbonentMode
    {
        Listener = 1,
        Speaker = 2,
        Dialog = 3,
        Mute = 4
    }
}
