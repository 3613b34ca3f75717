/*
 * Two shapes of a body holding one server state. The Models class keeps it as a free string. The
 * Models.Redundancy class reads and writes it as a ServerState enum name and converts to and from
 * the domain RedundancyParams.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class RedundancyParams
    {
        public RedundancyParams() { }
        public RedundancyParams(string serverState = default)
        {
            ServerState = serverState;
        }

        [JsonProperty(PropertyName = "ServerState")]
        public string ServerState { get; set; }
    }
}
namespace NorraTo.Infrastructure.SynapseServiceClient.Models.Redundancy
{
    using Domain.Models.Redundancy.Enums;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;


    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class RedundancyParams
    {
        /// <summary>
        /// Serialised by name. A name that ServerState lacks fails deserialisation, and a missing
        /// key leaves the enum's zero value.
        /// </summary>
        [JsonProperty("ServerState")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ServerState ServerState { get; set; }
    }

    public static class RedundancyParamsConverter
    {
        public static Domain.Models.Redundancy.RedundancyParams ToModel(this RedundancyParams dataModel)
        {
            return new Domain.Models.Redundancy.RedundancyParams()
            {
                ServerState = dataModel.ServerState
            };
        }

        public static RedundancyParams ToDataModel(this Domain.Models.Redundancy.RedundancyParams model)
        {
            return new RedundancyParams()
            {
                ServerState = model.ServerState
            };
        }
    }
}
