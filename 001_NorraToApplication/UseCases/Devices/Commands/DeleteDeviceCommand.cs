/*
 * Defines a MediatR request that deletes a device, its handler and a validator that guards the
 * deletion. The validator applies its checks in a fixed order. The Id must be non-empty, must
 * exist in the DomainStore, and the device must be disabled and in the Disconnected state. The
 * handler does no lookup of its own and passes the Id straight to ISynapseService.DeleteDevice.
 */
namespace NorraTo.Application.UseCases.Devices.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using FluentValidation;

    using MediatR;

    using Microsoft.Extensions.Logging;

    using Newtonsoft.Json;

    using NorraTo.Application.Exceptions;
    using NorraTo.Application.Services.SynapseService;
    using NorraTo.Application.Store;
    using NorraTo.Domain.Models;

    /// <summary>
    /// Команда на удаление устройства
    /// </summary>
    public class DeleteDeviceCommand : IRequest
    {
        /// <summary>
        /// Идентификатор устройства, которое следует удалить
        /// </summary>
        public string Id { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);

            return $"{nameof(DeleteDeviceCommand)}: {json}";
        }
    }

    public class DeleteDeviceCommandHandler : IRequestHandler<DeleteDeviceCommand>
    {
        private readonly ILogger<DeleteDeviceCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public DeleteDeviceCommandHandler(ILogger<DeleteDeviceCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            this._synapseService = synapseService;
            this._domainStore = domainStore;
        }

        public async Task<Unit> Handle(DeleteDeviceCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The handler relies on the validator for every precondition, because the id goes
                // to the service unchecked.
                await _synapseService.DeleteDevice(request.Id);
            }
            catch (Exception e)
            {
                // Any service failure is rethrown as BusinessLogicException with the cause kept as
                // the inner exception.
                throw new BusinessLogicException("Ошибка удаления устройства", e);
            }

            return Unit.Value;
        }
    }
    
    #region Validator

    public class DeleteDeviceCommandValidator : AbstractValidator<DeleteDeviceCommand>
    {
        private readonly DomainStore _domainStore;

        public DeleteDeviceCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            // StopOnFirstFailure ends the chain at the first broken rule. As a result, both
            // GetById calls run only after the id has been found in the full list, and only the
            // first failing message is reported. For example, an enabled device that is still
            // connected gets only "Устройство не деактивировано".
            RuleFor(x => x.Id).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithMessage("Не указан идентификатор устройства")
                              .Must(x => _domainStore.Devices.GetFullList().Any(d => d.Id == x))
                              .WithMessage("Устройство с указанным идентификатором не существует")
                              .Must(x => _domainStore.Devices.GetById(x, false).Enabled == false)
                              .WithMessage("Устройство не деактивировано")
                              .Must(x => _domainStore.Devices.GetById(x, false).State == DeviceState.Disconnected)
                              .WithMessage("Устройство подключено");
        }

    }

    #endregion
}
