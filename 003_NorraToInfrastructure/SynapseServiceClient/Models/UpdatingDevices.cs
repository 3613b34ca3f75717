/*
 * JSON model pairing one version file name with a list of device strings. The constructor stores
 * the given list as is, not a copy, and the list stays null when omitted.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class UpdatingDevices
    {
        public UpdatingDevices() { }
        public UpdatingDevices(string versionFileName = default, IList<string> devices = default)
        {
            VersionFileName = versionFileName;
            Devices = devices;
        }

        [JsonProperty(PropertyName = "VersionFileName")]
        public string VersionFileName { get; set; }

        [JsonProperty(PropertyName = "Devices")]
        public IList<string> Devices { get; set; }
    }
}
