/*
 * Defines a MediatR request that resets a device's data, its handler and a validator. The
 * validator requires a non-empty Id known to the DomainStore and a device that is enabled. The
 * handler passes the Id unchanged to ISynapseService.ResetDevice and wraps any failure in a
 * BusinessLogicException.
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
    /// Команда на сброс данных устройства
    /// </summary>
    public class ResetDeviceCommand : IRequest
    {
        /// <summary>
        /// Идентификатор устройства, данные которого следует сбросить
        /// </summary>
        public string Id { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);

            return $"{nameof(ResetDeviceCommand)}: {json}";
        }
    }

    public class ResetDeviceCommandHandler : IRequestHandler<ResetDeviceCommand>
    {
        private readonly ILogger<ResetDeviceCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ResetDeviceCommandHandler(ILogger<ResetDeviceCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            this._synapseService = synapseService;
            this._domainStore = domainStore;
        }

        public async Task<Unit> Handle(ResetDeviceCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // No store lookup happens here; existence and the enabled state are checked only
                // by the validator.
                await _synapseService.ResetDevice(request.Id);
            }
            catch (Exception e)
            {
                // The service exception is kept as the inner exception of the
                // BusinessLogicException.
                throw new BusinessLogicException("Ошибка сброса данных устройства", e);
            }

            return Unit.Value;
        }
    }
    
    #region Validator

    public class ResetDeviceCommandValidator : AbstractValidator<ResetDeviceCommand>
    {
        private readonly DomainStore _domainStore;

        public ResetDeviceCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;
            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор устройства");
            // This rule is guarded by When instead of a cascade, so it runs only for a non-empty
            // Id, and an empty Id yields just the first message.
            RuleFor(x => x.Id).Must(x => _domainStore.Devices.GetFullList().Any(o => o.Id == x))
                                .When(x => !string.IsNullOrEmpty(x.Id)).WithMessage("Устройство с заданным идентификатором не найдено");
            // The When condition repeats the existence check, so GetById is reached only for an id
            // that is present in the full list. An unknown id therefore reports "not found" and
            // never the "not available" message.
            RuleFor(x => x.Id).Must(x => _domainStore.Devices.GetById(x, false).Enabled)
                                .When(x => !string.IsNullOrEmpty(x.Id) && _domainStore.Devices.GetFullList().Any(o => o.Id == x.Id)).WithMessage("Устройство не доступно для работы");
        }

    }

    #endregion
}
