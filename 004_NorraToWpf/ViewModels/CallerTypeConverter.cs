using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Тип абонента технического соединения для отображения.
    /// </summary>
    public static class CallerTypeConverter
    {
        public static CallerType ConvertToCallerType(IntercomAbonentType type)
        {
            // Only User is shown as Admin; every other abonent type is shown as Device.
            return type == IntercomAbonentType.User ? CallerType.Admin : CallerType.Device;
        }
    }
}
