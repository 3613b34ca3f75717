/*
 * Turns the Tone test mode of one abonent on or off. The validator rejects a missing or unknown
 * id. It also rejects enabling while the tone, tone 2 or loopback is already on, and disabling a
 * tone that is not on. The handler then clones the stored abonent, adds or removes
 * AbonentTestMode.Tone on the clone and sends it through ISynapseService.UpdateAbonent, leaving
 * the stored object untouched. Equals and GetHashCode give the command value equality over
 * AbonentId and Enable.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Команда для включения/отключения генератора тонального сигнала для абонента.
    /// Включение и отключение настройки выполняется за одну транзакцию.
    /// </summary>
    public class SetToneForAbonentCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, по которому будет произведено обновление конфигурации
        /// </summary>
        public string AbonentId { get; set; }

        /// <summary>
        /// Включен или отключен тон проверки
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Переопределение для вывода в лог
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"SetToneForAbonentCommand: {json}";
        }

        /// <summary>
        /// Переопределение для проверок на равенство объектов
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Commands are equal only when both fields match, so an Enable true and an Enable
            // false command for the same abonent differ.
            return obj is SetToneForAbonentCommand command &&
                   AbonentId == command.AbonentId &&
                   Enable == command.Enable;
        }

        /// <summary>
        /// Переопределение для вычисления HasCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashCode = 906094387;
            // Combines the hash of AbonentId, which the default comparer also accepts when null,
            // with the hash of Enable, keeping hashes consistent with Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AbonentId);
            hashCode = hashCode * -1521134295 + Enable.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Обработчик команды установки тонального сигнала для абонента <see cref="SetToneForAbonentCommand"/>.
    /// </summary>
    public class SetToneForAbonentCommandHandler : IRequestHandler<SetToneForAbonentCommand>
    {
        private readonly ILogger<SetToneForAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;


        /// <summary>
        /// Конструктор
        /// </summary>
        public SetToneForAbonentCommandHandler(
            ILogger<SetToneForAbonentCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _domainStore = domainStore;
            _synapseService = synapseService;
        }

        /// <inheritdoc />
        public async Task<Unit> Handle(SetToneForAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                Abonent abonent = _domainStore.Abonents.GetById(request.AbonentId);
                // The tone flag is changed on a copy, so this handler does not modify the abonent
                // held in the store.
                Abonent abonentCopy = abonent.Clone();
                if (request.Enable)
                {
                    abonentCopy.AddTestMode(AbonentTestMode.Tone);
                }
                else
                {
                    abonentCopy.RemoveTestMode(AbonentTestMode.Tone);
                }

                await _synapseService.UpdateAbonent(abonentCopy);
            }
            catch (Exception e)
            {
                // Any failure, including one from the lookup, becomes a BusinessLogicException
                // whose message says whether enabling or disabling failed.
                throw new BusinessLogicException(
                    request.Enable
                        ? $"Не удалось включить тон для абонента {request.AbonentId}"
                        : $"Не удалось отключить тон для абонента {request.AbonentId}", e);
            }

            return Unit.Value;
        }
    }

    /// <summary>
    /// Валидатор для <see cref="SetToneForAbonentCommand" />
    /// </summary>
    public class SetToneForAbonentCommandValidator : AbstractValidator<SetToneForAbonentCommand>
    {
        private readonly DomainStore _domainStore;

        public SetToneForAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");

            // Runs for every enable request, even with an unknown id. All over no matching abonent
            // is true, so only a known abonent with HasTone2 set fails here.
            RuleFor(x => x)
                .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasTone2))
                .When(x => x.Enable)
                .OverridePropertyName(x => x.Enable)
                .WithMessage("У абонента уже включен тон 2");

            // Existence is checked only for a non-empty id, since the rule above already reports
            // an empty one. The nested rules depend on this check passing.
            RuleFor(x => x.AbonentId)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.AbonentId))
                .WithMessage("Абонент с заданным идентификатором не найден")
                .DependentRules(() =>
                {
                    // Enabling requires the tone to be off: for an abonent with HasTone true and a
                    // request with Enable true, no abonent matches, so the rule fails with the
                    // already-on message.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasTone))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента уже включен тон");

                    // Disabling requires the tone to be on, so turning off an inactive tone is
                    // rejected here rather than sent to the service.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && o.HasTone))
                        .When(x => !x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента не включен тон");

                    // Enabling is also refused while the abonent has loopback on; like the rules
                    // above, it reports its failure under Enable.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o => o.Id != x.AbonentId || !o.HasLoopBack))
                        .When(x => x.Enable)
                        .OverridePropertyName(x => x.Enable)
                        .WithMessage("У абонента включен режим обратной петли");
                });
        }
    }
}
