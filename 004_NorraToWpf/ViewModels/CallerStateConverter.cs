/*
 * Maps an intercom call state onto the caller state used for display. InCall, OutCall and Dialog
 * pass through by name.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Состояние вызова абонента технического соединения для отображения.
    /// </summary>
    public static class CallerStateConverter
    {
        public static CallerState ConvertToCallerState(IntercomCallState state)
        {
            switch (state)
            {
                case IntercomCallState.InCall:
                    return CallerState.InCall;
                case IntercomCallState.OutCall:
                    return CallerState.OutCall;
                case IntercomCallState.Dialog:
                    return CallerState.Dialog;
                // Every other intercom state, including an out-of-range numeric value cast to the
                // enum, is shown as Off.
                default:
                    return CallerState.Off;
            }
        }
    }
}
