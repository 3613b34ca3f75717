/*
 * Validates a conference request as one chain of rules on AbonentIds built with nested
 * DependentRules, each running only when all earlier ones passed. The list must be non-empty, hold
 * more than two entries, have no null or empty id, name only abonents present in DomainStore,
 * contain no id twice, and list only abonents without a connection. Because of this order, the
 * last rule looks up only ids already known to exist.
 */
using FluentValidation;
using NorraTo.Application.Store;
using System.Collections.Generic;
using System.Linq;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class ConnectAsConferenceCommandValidator : AbstractValidator<ConnectAsConferenceCommand>
    {
        private readonly DomainStore _domainStore;

        public ConnectAsConferenceCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentIds)
                .NotEmpty()
                .WithMessage("Список абонентов для соединения пуст")
                .DependentRules(() =>
                {
                    RuleFor(x => x.AbonentIds)
                        .Must(x => x.Count > 2)
                        .WithMessage("Недостаточное количество абонентов для соединения вида 'Группа - конференция'")
                        .DependentRules(() =>
                        {
                            RuleFor(x => x.AbonentIds)
                                .Must(x => x.TrueForAll(id => !string.IsNullOrEmpty(id)))
                                .WithMessage("Не задан идентификатор одного из абонентов")
                                .DependentRules(() =>
                                {
                                    RuleFor(x => x.AbonentIds)
                                        .Must(x => !x.Any(id => !_domainStore.Abonents.Any(a => a.Id == id)))
                                        .WithMessage("Один из абонентов с заданным идентификатором не найден")
                                        .DependentRules(() =>
                                        {
                                            RuleFor(x => x.AbonentIds)
                                                .Must(ValidateUnique)
                                                .WithMessage("Один из абонентов выбран несколько раз")
                                                .DependentRules(() =>
                                                {
                                                    // A single abonent with HasConnection set fails the
                                                    // whole list.
                                                    RuleFor(x => x.AbonentIds)
                                                        .Must(x => x.All(id => !_domainStore.Abonents.FirstOrDefault(a => a.Id == id).HasConnection))
                                                        .WithMessage("Один из абонентов уже имеет соединение");
                                                });
                                        });
                                });
                        });
                });
        }

        /// <summary>
        /// Counts distinct ids by grouping: {"a","b","a"} forms 2 groups against 3 entries, so it
        /// returns false.
        /// </summary>
        private bool ValidateUnique(List<string> x) => x.GroupBy(id => id).Count() == x.Count ;
    }
}
