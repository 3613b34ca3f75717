/*
 * Message kinds, info or error, numbered from 1 so zero matches neither.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum MessageType
    {
        Info = 1,
        Error
    }
}
