/*
 * Runs every registered FluentValidation validator on the request before the next pipeline step.
 * All failures from all validators are gathered into one ValidationException. A request type with
 * no registered validator is rejected outright, so each request needs at least one validator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;

namespace NorraTo.Application.Behaviour
{
	/// <summary>Обработчик пайплана, выполняющий проверку запросов.</summary>
	public class RequestValidationBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
		where TRequest : IRequest<TResponse>
	{
		public RequestValidationBehavior( IEnumerable<IValidator<TRequest>> validators )
		{
			_validators = validators;
		}

		public Task<TResponse> Handle( TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next )
		{
			var context = new ValidationContext<TRequest>( request );

			if (_validators.Count() == 0)
				throw new System.Exception( "Dev. Для запроса не определен валидатор" );
			
			var errors = _validators
					.Select( v => v.Validate( context ) )
					.SelectMany( result => result.Errors )
					.Where( f => f != null )
					.ToList();

			if ( errors.Count > 0 )
			{
				throw new ValidationException( errors );
			}

			// Reached only when the collected failure list is empty.
			return next();
		}

		private readonly IEnumerable<IValidator<TRequest>> _validators;
	}
}
