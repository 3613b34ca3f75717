/*
 * Stores an address for each of roles A and B, together with a port and a running mode.
 */
using NorraTo.Domain.Models.Redundancy.Enums;

namespace NorraTo.Domain.Models.Redundancy
{
    public class RedundancyConfig
    {
        public RedundancyRole RedundancyRole { get; set; }

        /// <summary>
        /// Reads and writes whichever address matches RedundancyRole, so set the role first; with
        /// the default role A, a write here goes to RedundancyIpAddrA.
        /// </summary>
        public string RedundancyIpAddr
        {
            get
            {
                if (RedundancyRole == RedundancyRole.A) return RedundancyIpAddrA;
                return RedundancyIpAddrB;
            }
            set
            {
                if (RedundancyRole == RedundancyRole.A) RedundancyIpAddrA = value;
                else RedundancyIpAddrB = value;
            }
        }

        public string RedundancyIpAddrA { get; set; }
        public string RedundancyIpAddrB { get; set; }
        public int RedundancyPort { get; set; }

        public ServerRunningMode OperationMode { get; set; }
    }
}
