/*
 * Holds the build version and build date as plain, unparsed strings.
 */
namespace NorraTo.Domain.Models.Redundancy
{
    public class ServerVersion
    {
        public string BuildVersion { get; set; }

        public string BuildDate { get; set; }
    }
}
