/*
 * Wraps a single ServerState, which defaults to Inactive.
 */
using NorraTo.Domain.Models.Redundancy.Enums;

namespace NorraTo.Domain.Models.Redundancy
{
    public class RedundancyParams
    {
        public ServerState ServerState { get; set; }
    }
}
