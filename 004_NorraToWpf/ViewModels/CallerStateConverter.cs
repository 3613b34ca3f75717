using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Состояние вызова абонента технического соединения для отображения.
    /// Имя метода вызывающие используют именно такое: ConvertToCallerType возвращает состояние.
    /// </summary>
    public static class CallerStateConverter
    {
        public static CallerState ConvertToCallerType(IntercomCallState state)
        {
            switch (state)
            {
                case IntercomCallState.InCall:
                    return CallerState.InCall;
                case IntercomCallState.OutCall:
                    return CallerState.OutCall;
                case IntercomCallState.Dialog:
                    return CallerState.Dialog;
                default:
                    return CallerState.Off;
            }
        }
    }
}
