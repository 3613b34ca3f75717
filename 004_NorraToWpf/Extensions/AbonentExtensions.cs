/*
 * Builds a display name "device / abonent" for an abonent. Each part falls back from its title to
 * its id when the title is null or empty.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.Extensions
{
    public static class AbonentExtensions
    {
        /// <summary>
        /// Полное имя абонента: устройство и название (или идентификатор) абонента.
        /// </summary>
        public static string GetFullName(this Abonent abonent)
        {
            var title = string.IsNullOrEmpty(abonent.Title) ? abonent.Id : abonent.Title;
            var deviceTitle = string.IsNullOrEmpty(abonent.Device?.Title) ? abonent.Device?.Id : abonent.Device.Title;
            // Example: device "D1" and an abonent with an empty title and id "7" give "D1 / 7".
            // With no device, or a device whose title and id are both empty, only "7" is returned.
            return string.IsNullOrEmpty(deviceTitle) ? title : deviceTitle + " / " + title;
        }
    }
}
