/*
 * Defines a MediatR request that sets a device's order number, its handler and a validator. The
 * validator requires a non-empty Id known to the DomainStore and an order number of zero or more.
 * The handler clones the stored device, applies the new number with ChangeOrder, and sends the
 * clone to ISynapseService.UpdateDevice only when it differs from the stored one. Any failure
 * inside the handler is wrapped in a BusinessLogicException.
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
    /// Команда на изменения порядкового номера устройства
    /// </summary>
    public class ChangeDeviceOrderNumberCommand : IRequest
    {
        /// <summary>
        /// Идентификатор (ID/URI) устройства, для которого нужно изменить порядковый номер
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Новое значение порядкового номера устройства
        /// </summary>
        public int OrderNumber { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // The log text carries both fields, for example ChangeDeviceOrderNumberCommand:
            // {"Id":"...","OrderNumber":3}.
            var json = JsonConvert.SerializeObject(this);

            return $"{nameof(ChangeDeviceOrderNumberCommand)}: {json}";
        }
    }

    public class ChangeDeviceOrderNumberCommandHandler : IRequestHandler<ChangeDeviceOrderNumberCommand>
    {
        private readonly ILogger<ChangeDeviceOrderNumberCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeDeviceOrderNumberCommandHandler(ILogger<ChangeDeviceOrderNumberCommandHandler> logger, 
                                                      ISynapseService synapseService,
                                                      DomainStore domainStore)
        {
            _logger = logger;
            this._synapseService = synapseService;
            this._domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeDeviceOrderNumberCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Unlike the availability handler, GetById is called here with only the id, with
                // no second argument.
                var oldDevice = _domainStore.Devices.GetById(request.Id);
                var newDevice = oldDevice.Clone();

                newDevice.ChangeOrder(request.OrderNumber);

                // Requesting the number the device already has leaves the clone equal to the
                // original, so no update is sent.
                if (oldDevice.Equals(newDevice))
                {
                    _logger.LogTrace("В устройстве ничего не поменялось. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateDevice(newDevice);
            }
            catch (Exception e)
            {
                // The inner exception keeps the original cause, whether it came from the lookup or
                // from the service call.
                throw new BusinessLogicException(@"Ошибка смены порядкового номера устройства", e);
            }

            return Unit.Value;
        }
    }
    
    #region Validator

    public class ChangeDeviceOrderNumberCommandValidator : AbstractValidator<ChangeDeviceOrderNumberCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeDeviceOrderNumberCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор устройства");

            // The lookup is skipped for an empty Id, so that case reports only the
            // missing-identifier message.
            RuleFor(x => x.Id).Must(x => _domainStore.Devices.GetFullList().Any(o => o.Id == x))
                              .When(x => !string.IsNullOrEmpty(x.Id)).WithMessage("Устройство с заданным идентификатором не найдено");

            // Zero passes and -1 fails; there is no upper bound, and the value is not checked for
            // uniqueness among devices.
            RuleFor(x => x.OrderNumber).Must(x => x >= 0).WithMessage("Порядковый номер устройства не может быть отрицательным");
        }
    }

    #endregion
    
}
