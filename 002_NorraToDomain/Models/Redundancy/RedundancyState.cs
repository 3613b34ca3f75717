/*
 * Bundles a ServerState, a storage sync flag and an error description string.
 */
using NorraTo.Domain.Models.Redundancy.Enums;

namespace NorraTo.Domain.Models.Redundancy
{
    public class RedundancyState
    {
        public ServerState ServerState { get; set; }
        public bool StorageSyncState { get; set; }
        public string ErrorDesc { get; set; }
    }
}
