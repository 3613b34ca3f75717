/*
 * Defines a MediatR request that switches a device's availability flag, its handler and a
 * FluentValidation validator. The validator requires a non-empty Id that matches a device in the
 * DomainStore. The handler reads that device from the store, clones it, applies the new flag to
 * the clone, and passes the clone to ISynapseService.UpdateDevice only when it differs from the
 * original. Any failure inside the handler is rethrown as a BusinessLogicException.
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
    /// Команда на изменения значения доступности устройства для работы
    /// </summary>
    public class ChangeDeviceAvailabilityCommand : IRequest
    {
        /// <summary>
        /// Идентификатор (ID/URI) устройства, для которого нужно изменить признак доступности
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Новое значение доступности устройства для работы
        /// </summary>
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Json.NET serializes every public property, so log lines read like
            // ChangeDeviceAvailabilityCommand: {"Id":"...","Enabled":true}.
            var json = JsonConvert.SerializeObject(this);

            return $"{nameof(ChangeDeviceAvailabilityCommand)}: {json}";
        }
    }

    public class ChangeDeviceAvailabilityCommandHandler : IRequestHandler<ChangeDeviceAvailabilityCommand>
    {
        private readonly ILogger<ChangeDeviceAvailabilityCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeDeviceAvailabilityCommandHandler(ILogger<ChangeDeviceAvailabilityCommandHandler> logger, 
                                                      ISynapseService synapseService, 
                                                      DomainStore domainStore)
        {
            _logger = logger;
            this._synapseService = synapseService;
            this._domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeDeviceAvailabilityCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The change goes onto a clone so that the unmodified original remains available
                // as the baseline for the equality check below.
                var oldDevice = _domainStore.Devices.GetById(request.Id, false);
                var newDevice = oldDevice.Clone();

                newDevice.ChangeEnable(request.Enabled);

                // When the device already has the requested flag, Equals reports the clone as
                // unchanged and the method returns without calling the service.
                if (oldDevice.Equals(newDevice))
                {
                    _logger.LogTrace("В устройстве ничего не поменялось. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateDevice(newDevice);
            }
            catch (Exception e)
            {
                // Exceptions from the lookup, the clone or the service call all surface as
                // BusinessLogicException, with the original exception kept as the inner exception.
                throw new BusinessLogicException(@"Ошибка смены признака доступности устройства", e);
            }

            return Unit.Value;
        }
    }
    
    #region Validator

    public class ChangeDeviceAvailabilityCommandValidator : AbstractValidator<ChangeDeviceAvailabilityCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeDeviceAvailabilityCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор устройства");

            // The existence check runs only for a non-empty Id, so an empty Id produces just the
            // first message rather than both.
            RuleFor(x => x.Id).Must(x => _domainStore.Devices.GetFullList().Any(o => o.Id == x))
                              .When(x => !string.IsNullOrEmpty(x.Id)).WithMessage("Устройство с заданным идентификатором не найдено");
        }
    }

    #endregion
    
}
