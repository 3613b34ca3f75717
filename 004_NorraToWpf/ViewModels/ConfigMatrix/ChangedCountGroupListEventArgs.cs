/*
 * Event data that pairs a config group view model with whether it was added to or deleted from a
 * group list; both values are fixed when the object is constructed.
 */
namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public class ChangedCountGroupListEventArgs
    {
        public enum ChangeType
        {
            Added, Deleted
        }

        public ConfigGroupVM Group { get; }

        public ChangedCountGroupListEventArgs.ChangeType EventType { get; }

        public ChangedCountGroupListEventArgs(ConfigGroupVM group, ChangedCountGroupListEventArgs.ChangeType changeType)
        {
            Group = group;

            EventType = changeType;
        }
    }
}
