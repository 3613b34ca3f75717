/*
 * Defines a MediatR request that pushes a version file to a list of devices, its handler and a
 * validator. The validator checks only that filePath is not empty. The handler forwards both
 * values unchanged to ISynapseService.UpdateDeviceVersion, logs any failure and rethrows it as a
 * BusinessLogicException.
 */
namespace NorraTo.Application.UseCases.Devices.Commands
{
    using System;
    using System.Collections.Generic;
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
    /// Unlike the other device commands, this request has no ToString override, so its log text is
    /// the default type name.
    /// </summary>
    public class UpdateDeviceVersionCommand : IRequest
    {
        public string filePath { get; set; }
        public List<string> devices { get; set; }
    }

    public class UpdateDeviceVersionCommandHandler : IRequestHandler<UpdateDeviceVersionCommand>
    {
        private readonly ILogger<UpdateDeviceVersionCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UpdateDeviceVersionCommandHandler(ILogger<UpdateDeviceVersionCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            this._synapseService = synapseService;
            this._domainStore = domainStore;
        }

        public async Task<Unit> Handle(UpdateDeviceVersionCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The device list is not validated, so a null or empty list reaches the service
                // exactly as it was received.
                await _synapseService.UpdateDeviceVersion(request.filePath, request.devices);
            }
            catch (Exception e)
            {
                // This handler logs the error with its exception before wrapping it, while the
                // other handlers here only rethrow.
                _logger.LogError(e, "Ошибка обновления устройства");
                throw new BusinessLogicException("Ошибка обновления устройства", e);
            }

            return Unit.Value;
        }
    }
    
    #region Validator

    public class UpdateDeviceVersionCommandValidator : AbstractValidator<UpdateDeviceVersionCommand>
    {

        private readonly DomainStore _domainStore;

        public UpdateDeviceVersionCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // No other rule is declared, and the injected store is not used by any rule.
            RuleFor(x => x.filePath).NotEmpty().WithMessage("Не указана версия для обновления");
        }
    }

    #endregion
}
