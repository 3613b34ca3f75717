/*
 * Checks the DomainStore state before calling the next pipeline step. Before initialisation only
 * login and logout pass, and after a fatal error only logout passes. In the working and
 * temporary-error states every request passes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Authorization.Commands;

namespace NorraTo.Application.Behaviour
{
	public class StoreStateCheckerBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
		where TRequest : IRequest<TResponse>
	{
		private readonly DomainStore _domainStore;

		public StoreStateCheckerBehaviour( DomainStore domainStore )
		{
			_domainStore = domainStore;
		}

		public async Task<TResponse> Handle( TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next )
		{
			switch ( _domainStore.State.GetState() )
			{
				case StoreState.StateEnum.NotInited:
					// Login has to get through here because it is the request that runs while the
					// store is not yet initialised.
					if ( !( request is UserLoginCommand || request is UserLogoutCommand ) )
					{
						throw new BusinessLogicException( "Хранилище не проинициализровано" );
					}
					break;
				case StoreState.StateEnum.FatalError:
					if ( !( request is UserLogoutCommand ) )
					{
						throw new BusinessLogicException( "Хранилище находится в неконсистентном состоянии, необходим перезапуск" );
					}
					break;
				case StoreState.StateEnum.Worked:
				case StoreState.StateEnum.TempError:
					break;
				// A state value not listed here throws a plain Exception rather than
				// BusinessLogicException, so each new StateEnum member must be added to this
				// switch.
				default:
					throw new Exception( "dev. Не учтенное состояние хранилища" );
			}
			return await next().ConfigureAwait( false );
		}
	}
}
