/*
 * Validates a request to connect two abonents against the shared DomainStore. For each id, nested
 * DependentRules form a chain: the id must be non-empty, then match an abonent in the store, then
 * that abonent must have no connection. A later step runs only when the earlier one passed, so
 * GetById is reached only for ids already found. A separate rule rejects equal ids.
 */
using FluentValidation;
using NorraTo.Application.Store;
using System.Linq;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class Connect2AbonentsCommandValidator : AbstractValidator<Connect2AbonentsCommand>
    {
        private readonly DomainStore _domainStore;

        public Connect2AbonentsCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // Failing NotEmpty stops this chain here, so the store is never searched for an empty
            // id.
            RuleFor(x => x.IdAbonent1)
                .NotEmpty()
                .WithMessage("Не указан идентификатор первого абонента")
                .DependentRules(() =>
                {
                    RuleFor(x => x.IdAbonent1)
                        .Must(x => _domainStore.Abonents.Any(a => a.Id == x))
                        .WithMessage("Абонент с заданным идентификатором не найден")
                        .DependentRules(() =>
                        {
                            RuleFor(x => x.IdAbonent1)
                                .Must(x => !_domainStore.Abonents.GetById(x).HasConnection)
                                .WithMessage("Первый абонент уже имеет соединение");
                        });
                });

            RuleFor(x => x.IdAbonent2)
                .NotEmpty()
                .WithMessage("Не указан идентификатор второго абонента")
                .DependentRules(() =>
                {
                    RuleFor(x => x.IdAbonent2)
                        .Must(x => _domainStore.Abonents.Any(a => a.Id == x))
                        .WithMessage("Абонент с заданным идентификатором не найден")
                        .DependentRules(() =>
                        {
                            RuleFor(x => x.IdAbonent2)
                                .Must(x => !_domainStore.Abonents.GetById(x).HasConnection)
                                .WithMessage("Второй абонент уже имеет соединение");
                        });
                });

            // This rule is not nested under the others, so it runs even when an id is missing. For
            // example, both ids "5" build {"5","5"} and fail.
            RuleFor(x => new[] { x.IdAbonent1, x.IdAbonent2})
                .Must(x => x[0] != x[1])
                .WithMessage("Невозможно соединить абонента с самим собой");
        }

    }
}
