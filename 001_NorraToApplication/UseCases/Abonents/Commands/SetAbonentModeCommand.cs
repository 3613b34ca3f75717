/*
 * Changes an abonent's mode by sending an updated copy to the synapse service. The handler reads
 * the abonent from DomainStore, clones it, applies the mode to the clone and skips the call when
 * the clone still equals the original. The store entry itself is not modified here. The validator
 * rejects an Id that matches no abonent in the store.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using System.Linq;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class SetAbonentModeCommand : IRequest
    {
        public string Id { get; set; }

        public AbonentMode Mode { get; set; }

        /// <summary>
        /// Renders the command as its type name followed by its JSON form with Id and Mode.
        /// </summary>
        public override string ToString()
        {
            var value = JsonConvert.SerializeObject(this);

            return $"SetAbonentModeCommand: {value}";
        }
    }

    // MODEL
    // -----
    public class SetAbonentModeCommandHandler : IRequestHandler<SetAbonentModeCommand>
    {
        private readonly ILogger<SetAbonentModeCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public SetAbonentModeCommandHandler(ILogger<SetAbonentModeCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(SetAbonentModeCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var target = _domainStore.Abonents.GetById(request.Id);

                // Working on a clone keeps the stored abonent intact, so the Equals check below
                // compares the old state with the new one.
                var updTarget = target.Clone();

                updTarget.ChangeMode(request.Mode);

                if (target.Equals(updTarget))
                {
                    _logger.LogTrace("Режим абонента не изменился. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateAbonent(updTarget);
            }
            catch (Exception e)
            {
                // Any failure, including GetById throwing for an unknown Id or the service call
                // failing, is rethrown as BusinessLogicException with the original kept as the
                // inner exception.
                throw new BusinessLogicException("Ошибка обновления абонента (смена режима)", e);
            }

            return Unit.Value;
        }
    }

    // VALIDATOR
    // ---------
    public class SetAbonentModeCommandValidator : AbstractValidator<SetAbonentModeCommand>
    {
        private readonly DomainStore _domainStore;
        public SetAbonentModeCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x)).WithMessage("Абонент с заданным идентификатором не найден");
        }
    }
}
