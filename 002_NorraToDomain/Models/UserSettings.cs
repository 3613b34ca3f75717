/*
 * Holds one setting, whether the ringtone is on, which starts as false.
 */
namespace NorraTo.Domain.Models
{
    public class UserSettings
    {
        public bool RingtoneEnabled { get; set; }

        public UserSettings()
        {
            
        }
    }
}
