/*
 * Checks an UpdateDeviceCommand. The Id must be non-empty, must appear in the DomainStore's full
 * device list, and must belong to a device whose Enabled flag is set.
 */
using FluentValidation;
using NorraTo.Application.Store;
using System.Linq;

namespace NorraTo.Application.UseCases.Devices.Commands
{
    public class UpdateDeviceCommandValidator : AbstractValidator<UpdateDeviceCommand>
    {
        private readonly DomainStore _domainStore;

        public UpdateDeviceCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id).NotEmpty()
                .WithMessage("Не указан идентификатор устройства");

            // Searches GetFullList, and the rule runs only for a non-empty Id, so a missing Id
            // gives a single error.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Devices.GetFullList().Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.Id), ApplyConditionTo.CurrentValidator)
                .WithMessage("Устройство с заданным идентификатором не найдено");

            // Runs whenever the Id is non-empty, even if the existence rule has already failed for
            // it.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Devices.GetById(x, false).Enabled)
                .When(x => !string.IsNullOrEmpty(x.Id), ApplyConditionTo.CurrentValidator)
                .WithMessage("Устройство не доступно для работы");
        }
    }
}
