/*
 * Passes the request on and watches for a BusinessLogicException whose inner exception is a
 * Synapse call that returned HTTP 401. In that case it marks the shared DomainStore state as a
 * fatal error and rethrows. StoreStateCheckerBehaviour then rejects every request except logout.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;

namespace NorraTo.Application.Behaviour
{
	public class StaleSessionCheckerBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
		where TRequest : IRequest<TResponse>
	{
		private readonly DomainStore _domainStore;

		public StaleSessionCheckerBehaviour( DomainStore domainStore )
		{
			_domainStore = domainStore;
		}

		public async Task<TResponse> Handle( TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next )
		{
			try
			{
				return await next().ConfigureAwait( false );
			}
			catch ( BusinessLogicException ex )
			{
				if ( ex.InnerException is SynapseCallErrorException syx && syx.HttpStatusCode == 401)
				{
					_domainStore.State.SetFatalError();
				}
				throw;
			}
		}	
	}

}
