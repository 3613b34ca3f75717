/*
 * Defines two shapes of the redundancy settings. The Models class keeps every field as a string or
 * nullable int, with one peer address. The Models.Redundancy class writes role and operation mode
 * as enum names, carries two peer addresses under keys ending A0 and B1, and sends the port as
 * RedundancyServerPort. Its converter maps that second class to and from the domain
 * RedundancyConfig field by field.
 */
using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
    public class RedundancyConfig
    {
        public RedundancyConfig() { }
        public RedundancyConfig(string redundancyRole = default, string redundancyIpAddr = default, int? redundancyPort = default, string operationMode = default)
        {
            RedundancyRole = redundancyRole;
            RedundancyIpAddr = redundancyIpAddr;
            RedundancyPort = redundancyPort;
            OperationMode = operationMode;
        }

        [JsonProperty(PropertyName = "RedundancyRole")]
        public string RedundancyRole { get; set; }

        [JsonProperty(PropertyName = "RedundancyIpAddr")]
        public string RedundancyIpAddr { get; set; }

        [JsonProperty(PropertyName = "RedundancyPort")]
        public int? RedundancyPort { get; set; }

        [JsonProperty(PropertyName = "OperationMode")]
        public string OperationMode { get; set; }
    }
}
namespace NorraTo.Infrastructure.SynapseServiceClient.Models.Redundancy
{
    using Domain.Models.Redundancy.Enums;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;


    /// <summary>
    /// Property names differ from the JSON keys. For example, RedundancyIpAddrA travels as
    /// RedundancyIpAddrA0, so renaming a property keeps the wire format, but changing an attribute
    /// string changes it.
    /// </summary>
    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class RedundancyConfig
    {
        /// <summary>
        /// StringEnumConverter writes the member name instead of its number. Reading a name that
        /// RedundancyRole lacks fails deserialisation.
        /// </summary>
        [JsonProperty("RedundancyRole")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RedundancyRole RedundancyRole { get; set; }

        [JsonProperty("RedundancyIpAddrA0")]
        public string RedundancyIpAddrA { get; set; }

        [JsonProperty("RedundancyIpAddrB1")]
        public string RedundancyIpAddrB { get; set; }

        /// <summary>
        /// A plain int, so a missing RedundancyServerPort key reads as 0.
        /// </summary>
        [JsonProperty("RedundancyServerPort")]
        public int RedundancyPort { get; set; }

        [JsonProperty("OperationMode")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ServerRunningMode OperationMode { get; set; }
    }

    public static class RedundancyConfigConverter
    {
        /// <summary>
        /// Copies all five fields one to one. A field added to either side must be added here and
        /// in ToDataModel.
        /// </summary>
        public static Domain.Models.Redundancy.RedundancyConfig ToModel(this RedundancyConfig dataModel)
        {
            return new Domain.Models.Redundancy.RedundancyConfig()
            {
                RedundancyRole = dataModel.RedundancyRole,
                RedundancyIpAddrA = dataModel.RedundancyIpAddrA,
                RedundancyIpAddrB = dataModel.RedundancyIpAddrB,
                RedundancyPort = dataModel.RedundancyPort,
                OperationMode = dataModel.OperationMode
            };
        }

        public static RedundancyConfig ToDataModel(this Domain.Models.Redundancy.RedundancyConfig model)
        {
            return new RedundancyConfig()
            {
                RedundancyRole = model.RedundancyRole,
                RedundancyIpAddrA = model.RedundancyIpAddrA,
                RedundancyIpAddrB = model.RedundancyIpAddrB,
                RedundancyPort = model.RedundancyPort,
                OperationMode = model.OperationMode
            };
        }
    }
}
