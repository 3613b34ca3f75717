/*
 * Plain settable holder of four audio thresholds: overflow level, nominal level, silence level and
 * silence count.
 */
namespace NorraTo.Domain.Models
{
    public class AudioParams
    {
        public float LevelOverflow { get; set; }
        public float NominalLevel { get; set; }
        public float SilenceAudioThreshold { get; set; }
        public int SilenceCountThreshold { get; set; }
    }
}
