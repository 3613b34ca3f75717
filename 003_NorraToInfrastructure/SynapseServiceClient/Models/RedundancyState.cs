/*
 * Two shapes of a server's redundancy status: its state, a storage sync flag and an error text.
 * The Models class keeps all three optional. The Models.Redundancy class uses a ServerState enum
 * written by name and a plain bool, and its converter copies the three fields to and from the
 * domain RedundancyState.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class RedundancyState
    {
        public RedundancyState() { }
        public RedundancyState(string serverState = default, bool? storageSyncState = default, string errorDesc = default)
        {
            ServerState = serverState;
            StorageSyncState = storageSyncState;
            ErrorDesc = errorDesc;
        }

        [JsonProperty(PropertyName = "ServerState")]
        public string ServerState { get; set; }

        [JsonProperty(PropertyName = "StorageSyncState")]
        public bool? StorageSyncState { get; set; }

        [JsonProperty(PropertyName = "ErrorDesc")]
        public string ErrorDesc { get; set; }
    }
}
namespace NorraTo.Infrastructure.SynapseServiceClient.Models.Redundancy
{
    using Domain.Models.Redundancy.Enums;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;


    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class RedundancyState
    {
        [JsonProperty("ServerState")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ServerState ServerState { get; set; }

        /// <summary>
        /// A plain bool, so a missing key reads as false and cannot be told apart from an explicit
        /// false.
        /// </summary>
        [JsonProperty("StorageSyncState")]
        public bool StorageSyncState { get; set; }

        [JsonProperty("ErrorDesc")]
        public string ErrorDesc { get; set; }
    }

    public static class RedundancyStateConverter
    {
        /// <summary>
        /// Extension method, called as dataModel.ToModel(). ErrorDesc is passed through unchanged,
        /// including null.
        /// </summary>
        public static Domain.Models.Redundancy.RedundancyState ToModel(this RedundancyState dataModel)
        {
            return new Domain.Models.Redundancy.RedundancyState()
            {
                ServerState = dataModel.ServerState,
                StorageSyncState = dataModel.StorageSyncState,
                ErrorDesc = dataModel.ErrorDesc
            };
        }

        public static RedundancyState ToDataModel(this Domain.Models.Redundancy.RedundancyState model)
        {
            return new RedundancyState()
            {
                ServerState = model.ServerState,
                StorageSyncState = model.StorageSyncState,
                ErrorDesc = model.ErrorDesc
            };
        }
    }
}
