/*
 * Switches how the operator works with one abonent, keeping at most one abonent in a mode other
 * than Off. The validator checks, in sequence, that AbonentId is set and names a known abonent. It
 * then checks that the requested mode differs from the current one and, for any mode but Off, that
 * the abonent has no loopback. The handler sends the change through ISynapseService and only
 * afterwards updates the abonents in DomainStore. The previously active abonent is set to Off, and
 * the target gets the requested mode.
 */
using MediatR;
using Newtonsoft.Json;
using NorraTo.Domain.Models;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using System.Linq;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Команда для изменения режима работы оператора с абонентом
    /// </summary>
    public class ChangeOperatorModeCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, по которому будет произведено обновление конфигурации
        /// </summary>
        public string AbonentId { get; set; }

        /// <summary>
        /// Режим работы оператора с абонентом
        /// </summary>
        public OperatorToAbonentMode Mode { get; set; }

        /// <summary>
        /// Переопределение для вывода в лог
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"ChangeOperatorModeCommand: {json}";
        }
    }


    // MODEL
    // -----
    public class ChangeOperatorModeCommandHandler : IRequestHandler<ChangeOperatorModeCommand>
    {
        private readonly ILogger<ChangeOperatorModeCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeOperatorModeCommandHandler(ILogger<ChangeOperatorModeCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeOperatorModeCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var abonent = _domainStore.Abonents.GetById(request.AbonentId);

                // Finds the other abonent currently in a non-Off mode, if any: with A active and a
                // request for B, this yields A. SingleOrDefault throws if two or more others
                // match, and that exception is wrapped below.
                var prevWorkingAbonent = _domainStore.Abonents.SingleOrDefault(x => x.Id != request.AbonentId && x.OperatorMode != OperatorToAbonentMode.Off);

                await _synapseService.ChangeOperatorMode(abonent.Id, request.Mode);

                // Local modes change only after the service call returns, so a failed call leaves
                // the store's modes as they were. The previous abonent is switched Off even when
                // the requested mode is itself Off.
                prevWorkingAbonent?.ChangeOperatorMode(OperatorToAbonentMode.Off);
                abonent.ChangeOperatorMode(request.Mode);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка смены режима взаимодействия с абонентом", e);
            }

            return Unit.Value;
        }
    }

    // VALIDATOR
    // ---------
    public class ChangeOperatorModeCommandValidator : AbstractValidator<ChangeOperatorModeCommand>
    {
        private readonly DomainStore _domainStore;
        public ChangeOperatorModeCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentId)
                .NotEmpty().WithMessage("Не указан идентификатор абонента")
                .DependentRules(() =>
                {
                    RuleFor(x => x.AbonentId)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x)).WithMessage("Абонент с заданным идентификатором не найден")
                        .DependentRules(() =>
                        {
                            // These whole-command rules report under AbonentId through
                            // OverridePropertyName. Requesting the mode the abonent already has is
                            // rejected here.
                            RuleFor(x => x)
                                .Must(x => _domainStore.Abonents.GetById(x.AbonentId).OperatorMode != x.Mode)
                                .WithMessage("С абонентом уже установлен соответствующий режим работы").OverridePropertyName(x => x.AbonentId);

                            // Loopback blocks only switching into a non-Off mode; turning the
                            // operator Off is allowed even while loopback is on.
                            RuleFor(x => x)
                                .Must(x => !_domainStore.Abonents.GetById(x.AbonentId).HasLoopBack)
                                .When(x => x.Mode != OperatorToAbonentMode.Off)
                                .WithMessage("У абонента включен режим обратной петли").OverridePropertyName(x => x.AbonentId);
                        });
                });
        }
    }
}
