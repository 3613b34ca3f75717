/*
 * Redundancy calls addressed to a server chosen by RedundancyRole. Each one returns a string named
 * error, alone for the put calls and paired with the result for the get calls.
 */
using System.Threading.Tasks;
using NorraTo.Domain.Models.Redundancy;
using NorraTo.Domain.Models.Redundancy.Enums;

namespace NorraTo.Application.Services.SynapseService
{
	public interface ISynapseSystemClient
	{
		Task<(string error, RedundancyConfig config)> GetConfig( RedundancyRole server );
		Task<(string error, RedundancyState state)> GetState( RedundancyRole server  );
		Task<string> PutRedundancyParams( RedundancyRole server, RedundancyParams redundancyParams );
		Task<string> PutRedundancyConfig( RedundancyRole server, RedundancyConfig config );
		Task<(string error, ServerVersion version)> GetServerVersion( RedundancyRole server );
	}
}
