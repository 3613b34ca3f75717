/*
 * Changes an abonent's order number by applying it to a clone of the abonent held in the shared
 * DomainStore and sending that clone to the synapse service. The clone is compared with the stored
 * abonent first, so an unchanged order number ends the command without calling the service. Every
 * exception raised along the way is rethrown as a BusinessLogicException.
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

    public class ChangeAbonentOrderNumberCommandHandler : IRequestHandler<ChangeAbonentOrderNumberCommand, Unit>
    {
        private readonly ILogger<ChangeAbonentOrderNumberCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeAbonentOrderNumberCommandHandler(
            ILogger<ChangeAbonentOrderNumberCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeAbonentOrderNumberCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var abonent = _domainStore.Abonents.GetById(request.Id);
                // The stored instance stays untouched, which lets the equality check below tell
                // whether ChangeOrder actually altered anything.
                var clone = abonent.Clone();
                clone.ChangeOrder(request.OrderNumber);

                // When they are equal, UpdateAbonent is skipped entirely.
                if (abonent.Equals(clone))
                {
                    _logger.LogTrace("Порядковый номер абонента не изменился. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateAbonent(clone);
                return Unit.Value;
            }
            catch (Exception e)
            {
                // This also catches a failing GetById lookup for an unknown id, with the original
                // exception kept as the inner one.
                throw new BusinessLogicException("Ошибка при обновлении порядкового номера абонента", e);
            }
        }
    }
}
