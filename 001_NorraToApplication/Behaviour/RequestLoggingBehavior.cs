/*
 * Logs every request in the MediatR pipeline under a fresh Guid, so its start, completion and
 * failure entries can be matched. The next handler's result is logged at Debug level. Any
 * exception is logged with its message and then rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace NorraTo.Application.Behaviour
{
	/// <summary>Обработчик пайплана, выполняющий логгирование попадающих в него запросов.</summary>
	public class RequestLoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
		where TRequest : IRequest<TResponse>
	{
		public RequestLoggingBehavior( ILogger<RequestLoggingBehavior<TRequest, TResponse>> logger )
		{
			_logger = logger;
		}

		public async Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
		{
			var guid = Guid.NewGuid();
			try
			{
				_logger.LogInformation( "Executing request {commandId}: {command}", guid, request );
				var result = await next().ConfigureAwait( false );
				// Unit is MediatR's empty response, so requests without a real result leave it out
				// of the completion entry.
				if ( typeof( TResponse ) == typeof( Unit ) )
				{
					_logger.LogDebug( "Completed request {commandId}", guid );
				}
				else
				{
					_logger.LogDebug( "Completed request {commandId} with result {commandResult}", guid, result );
				}

				return result;
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, "Error while executing request {commandId}: {error}", guid, ex.Message );
				// A bare throw keeps the original stack trace for outer behaviours and callers.
				throw;
			}
		}

		private ILogger _logger;
	}
}
