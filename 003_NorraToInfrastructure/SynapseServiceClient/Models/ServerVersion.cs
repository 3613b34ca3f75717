/*
 * JSON model of a server's build version and build date, both kept as strings.
 */
using Newtonsoft.Json;
using NorraTo.Domain.Models.Redundancy;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class ServerVersion
    {
        public ServerVersion() { }
        public ServerVersion(string buildVersion = default, string buildDate = default)
        {
            BuildVersion = buildVersion;
            BuildDate = buildDate;
        }

        [JsonProperty(PropertyName = "BuildVersion")]
        public string BuildVersion { get; set; }

        [JsonProperty(PropertyName = "BuildDate")]
        public string BuildDate { get; set; }

        /// <summary>
        /// Copies both strings into a new domain ServerVersion without parsing, so BuildDate keeps
        /// whatever format the server sent.
        /// </summary>
        public Domain.Models.Redundancy.ServerVersion ToModel()
        {
            return new Domain.Models.Redundancy.ServerVersion
            {
                BuildVersion = BuildVersion,
                BuildDate = BuildDate
            };
        }
    }
}
