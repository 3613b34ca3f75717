/*
 * Applies a new title and comment to a device. The handler works on a clone of the stored device
 * and compares it with the original, and it calls the synapse service only if something changed.
 * Failures from the lookup, the update or the service come out as a BusinessLogicException.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Devices.Commands
{
    public class UpdateDeviceCommandHandler : IRequestHandler<UpdateDeviceCommand, Unit>
    {
        private readonly ILogger<UpdateDeviceCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UpdateDeviceCommandHandler(ILogger<UpdateDeviceCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(UpdateDeviceCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var actualDevice = _domainStore.Devices.GetById(request.Id, true);

                // Update is applied to the clone, and actualDevice is then compared against it.
                // The no-change check works only because Clone returns a separate object; if both
                // referred to one object they would always compare equal and no update would be
                // sent.
                var newDataDevice = actualDevice.Clone();
                newDataDevice.Update(request.Title, request.Comment);
                // With the same title and comment, Equals decides there is nothing to send, so the
                // handler logs a trace message and returns without calling the service.
                if (actualDevice.Equals(newDataDevice))
                {
                    _logger.LogTrace($"В устройстве ничего не поменялось. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                // The service receives the changed clone, not the object held in the store.
                await _synapseService.UpdateDevice(newDataDevice);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка обновления устройства", e);
            }

            return Unit.Value;
        }
    }
}
