/*
 * Turns loopback on or off by adding or removing only LoopBack on a clone of the stored abonent,
 * then sends the clone to the synapse service. The other test modes are left as they are. No
 * equality check is made, so the update is sent even when loopback is already in the requested
 * state. Failures are rethrown as a BusinessLogicException whose message depends on the direction.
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

    public class SetLoopBackForAbonentCommandHandler : IRequestHandler<SetLoopBackForAbonentCommand, Unit>
    {
        private readonly ILogger<SetLoopBackForAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public SetLoopBackForAbonentCommandHandler(
            ILogger<SetLoopBackForAbonentCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(SetLoopBackForAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Cloning keeps DomainStore's instance unchanged while the update is prepared; a
                // failing lookup is caught below.
                var abonent = _domainStore.Abonents.GetById(request.AbonentId).Clone();

                // For example, Enable true adds LoopBack to whatever modes are already set.
                if (request.Enable)
                {
                    abonent.AddTestMode(AbonentTestMode.LoopBack);
                }
                else
                {
                    abonent.RemoveTestMode(AbonentTestMode.LoopBack);
                }

                await _synapseService.UpdateAbonent(abonent);

                return Unit.Value;
            }
            catch (Exception e)
            {
                // The message says "enable" or "disable" according to request.Enable, and the
                // abonent id is appended.
                throw new BusinessLogicException(
                    request.Enable
                        ? $"Не удалось включить режим обратной петли для абонента {request.AbonentId}"
                        : $"Не удалось отключить режим обратной петли для абонента {request.AbonentId}", e);
            }
        }
    }
}
