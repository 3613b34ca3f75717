/*
 * Handles an unlock request by passing its CommunicationId to the synapse service's
 * UnLockConnection and returning Unit.Value once that call completes.
 */
using System;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Threading;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class UnlockConnectionCommandHandler : IRequestHandler<UnlockConnectionCommand, Unit>
    {
        private readonly ILogger<UnlockConnectionCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UnlockConnectionCommandHandler(ILogger<UnlockConnectionCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(UnlockConnectionCommand request, CancellationToken cancellationToken)
        {
            // Any exception from the service is rethrown as BusinessLogicException with the
            // original as the inner exception, so callers see one exception type for every unlock
            // failure.
            try
            {
                await _synapseService.UnLockConnection(request.CommunicationId);
            }
            catch (Exception ex)
            {
                throw new BusinessLogicException("Ошибка разблокировки соединения", ex);
            }
            return Unit.Value;
        }
    }
}
