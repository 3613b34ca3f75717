/*
 * Microphone modes numbered from 1, whose Description attributes hold display text.
 */
using System.ComponentModel;

namespace NorraTo.Wpf.ViewModels
{
    public enum MicrophoneModeValue
    {
        [Description("PUSH-TO-TALK")]
        PushToTalk = 1,
        [Description("ПОСТОЯННО ВКЛЮЧЕН")]
        DefaultMode
    }

}
