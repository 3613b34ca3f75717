/*
 * Validates the order-number command: Id must be non-empty and must match an abonent in
 * DomainStore. OrderNumber must be zero or greater, so 0 passes and -1 fails.
 */
namespace NorraTo.Application.UseCases.Abonents.Commands
{
    using Application.Store;
    using FluentValidation;
    using System.Linq;

    public class ChangeAbonentOrderNumberCommandValidator : AbstractValidator<ChangeAbonentOrderNumberCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeAbonentOrderNumberCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id)
                .NotEmpty()
                .WithMessage("Не указан идентификатор абонента")
                .DependentRules(() =>
                {
                    RuleFor(x => x.Id)
                        .Must(x => _domainStore.Abonents.Any(a => a.Id == x))
                        .WithMessage("Абонент с заданным идентификатором не найден");
                });

            RuleFor(x => x.OrderNumber)
                .Must(x => x >= 0)
                .WithMessage("Порядковый номер абонента не может быть отрицательным");
        }
    }
}
