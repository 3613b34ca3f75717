/*
 * FluentValidation rules for the device abonent report request; the only check is that the output
 * file path is set.
 */
using FluentValidation;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Reports.Commands
{
    public class DeviceAbonentReportCommandValidator : AbstractValidator<DeviceAbonentReportCommand>
    {
        readonly DomainStore _domainStore;

        public DeviceAbonentReportCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // NotEmpty fails for a null, empty or whitespace-only path and reports the given
            // message.
            RuleFor(x => x.FilePath)
                .NotEmpty().WithMessage("путь для сохранения не задан");
        }
    }
}
