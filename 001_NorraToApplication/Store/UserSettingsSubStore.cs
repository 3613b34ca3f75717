/*
 * Holds user settings, starting from a default instance; Update replaces the whole object and
 * raises no change notification.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class UserSettingsSubStore
    {
        public UserSettings UserSettings { get; private set; } = new UserSettings();

        internal void Update(UserSettings userSettings)
        {
            UserSettings = userSettings;
        }
    }
}
