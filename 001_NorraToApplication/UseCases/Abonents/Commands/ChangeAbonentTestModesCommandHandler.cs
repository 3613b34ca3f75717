/*
 * Changes an abonent's test modes on a clone taken from DomainStore and sends that clone to the
 * synapse service. RemoveModes is applied first and AddModes second. Unlike the order-number
 * handler, there is no equality check, so the update is sent even when nothing changed. Any
 * failure is rethrown as a BusinessLogicException naming the abonent.
 */
namespace NorraTo.Application.UseCases.Abonents.Commands
{
    using Application.Exceptions;
    using Application.Services.SynapseService;
    using Application.Store;
    using Domain.Models;
    using MediatR;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class ChangeAbonentTestModesCommandHandler : IRequestHandler<ChangeAbonentTestModesCommand, Unit>
    {
        private readonly ILogger<ChangeAbonentTestModesCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeAbonentTestModesCommandHandler(
            ILogger<ChangeAbonentTestModesCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeAbonentTestModesCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var abonent = _domainStore.Abonents.GetById(request.AbonentId).Clone();

                // Swapping these two calls could change the result for a mode that appears in both
                // RemoveModes and AddModes.
                abonent.RemoveTestMode(request.RemoveModes);
                abonent.AddTestMode(request.AddModes);

                await _synapseService.UpdateAbonent(abonent);
                return Unit.Value;
            }
            catch (Exception e)
            {
                // The inner exception is kept, and the message includes the abonent id.
                throw new BusinessLogicException($"Не удалось изменить режим тестовой связи для абонента {request.AbonentId}", e);
            }
        }
    }
}
