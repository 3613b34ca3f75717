/*
 * Plain settable holder for audio log settings: block size, file duration, storage path, retention
 * days and local-time flag.
 */
namespace NorraTo.Domain.Models
{
    public class AudioLogConfig
    {
        public int BlockSizeMs { get; set; }
        public int FileDurationMin { get; set; }
        public string Path { get; set; }
        public int RetentionDays { get; set; }
        public bool UseLocalTime { get; set; }
    }
}
