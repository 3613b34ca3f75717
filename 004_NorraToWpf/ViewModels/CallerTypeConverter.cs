using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Тип абонента технического соединения для отображения.
    /// Имя метода вызывающие используют именно такое: ConvertToCallerState возвращает тип.
    /// </summary>
    public static class CallerTypeConverter
    {
        public static CallerType ConvertToCallerState(IntercomAbonentType type)
        {
            return type == IntercomAbonentType.User ? CallerType.Admin : CallerType.Device;
        }
    }
}
