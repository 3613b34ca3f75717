/*
 * Validates a request to join several abonents into one group connection around a main abonent,
 * checking each id against the abonent list held in the shared DomainStore. Two rule chains run
 * independently, one for MainAbonentId and one for AbonentIds. Within each chain, DependentRules
 * runs a later rule only when every earlier rule on that chain has passed, so at most one message
 * comes from each chain: the one from its first failing check. The final rule reads both
 * properties together.
 */
using System;
using System.Linq;
using NorraTo.Domain.Models;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class ConnectAsGroupWithMainAbonentCommandValidator : AbstractValidator<ConnectAsGroupWithMainAbonentCommand>
    {
        private readonly DomainStore _domainStore;
        public ConnectAsGroupWithMainAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.MainAbonentId)
                .NotEmpty()
                .WithMessage("Не задан главный абонент")
                .DependentRules(() =>
                {
                    // Runs only once MainAbonentId is non-empty; the id must equal the Id of some
                    // abonent in the store.
                    RuleFor(x => x.MainAbonentId)
                    .Must(x => _domainStore.Abonents.Any(a => a.Id == x))
                    .WithMessage("Указанный главный абонент не существует");
                });

            RuleFor(x => x.AbonentIds)
                .NotEmpty()
                .WithMessage("Список абонентов для соединения пуст")
                .DependentRules(() =>
                {
                    RuleFor(x => x.AbonentIds)
                    .Must(x => x.Count > 2)
                    .WithMessage("Недостаточное количество абонентов для соединения вида 'Группа - размножение'")
                    .DependentRules(() =>
                    {
                        RuleFor(x => x.AbonentIds)
                        .Must(x => x.All(id => !string.IsNullOrEmpty(id)))
                        .WithMessage("Не задан идентификатор одного из абонентов")
                        .DependentRules(() =>
                        {
                            RuleFor(x => x.AbonentIds)
                            .Must(x => !x.Any(id => !_domainStore.Abonents.Any(a => a.Id == id)))
                            .WithMessage("Один из абонентов с заданным идентификатором не найден")
                            .DependentRules(() =>
                            {
                                RuleFor(x => x.AbonentIds)
                                .Must(x => x.All(id => !_domainStore.Abonents.FirstOrDefault(a => a.Id == id).HasConnection))
                                .WithMessage("Один из абонентов уже имеет соединение")
                                .DependentRules(() =>
                                {
                                    RuleFor(x => x)
                                    .Must(x => x.AbonentIds.Contains(x.MainAbonentId) && x.AbonentIds.GroupBy(el => el).Count() == x.AbonentIds.Count)
                                    .WithMessage("Один из абонентов выбран несколько раз");
                                });
                            });
                        });
                    });
                });
        }
    }
}
