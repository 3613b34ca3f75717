/*
 * Push-to-talk source: none, a key or a mic button, with None as zero.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum PushToTalkSourceValue
    {
        None,
        Key,
        BtnMic
    }

}
