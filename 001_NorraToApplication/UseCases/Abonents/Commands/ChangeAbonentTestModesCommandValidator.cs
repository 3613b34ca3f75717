/*
 * Validates test-mode changes against both the command itself and the abonent's current state in
 * DomainStore. LoopBack must be exclusive: it cannot be requested together with Tone, Tone2 or
 * Loop. It also cannot be added while the stored abonent has any of those modes or a non-Disabled
 * operator mode. Conversely, Loop, Tone or Tone2 cannot be added while the stored abonent has
 * loopback. RemoveModes is never checked.
 */
namespace NorraTo.Application.UseCases.Abonents.Commands
{
    using Application.Store;
    using Domain.Models;
    using FluentValidation;
    using System.Linq;

    public class ChangeAbonentTestModesCommandValidator : AbstractValidator<ChangeAbonentTestModesCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeAbonentTestModesCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.AbonentId)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage("Не указан идентификатор абонента");

            // Example: AddModes holding LoopBack plus Tone fails, LoopBack alone passes, and Tone
            // plus Loop passes.
            RuleFor(x => x.AddModes)
                .Must(x => !x.HasLoopBack() || (!x.HasTone() && !x.HasTone2() && !x.HasLoop()))
                .WithMessage("Режим обратной петли может быть включен только эксклюзивно");

            RuleFor(x => x.AbonentId)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .When(x => !string.IsNullOrEmpty(x.AbonentId))
                .WithMessage("Абонент с заданным идентификатором не найден")
                .DependentRules(() =>
                {
                    // The whole command is validated because each check needs both AbonentId and
                    // AddModes. Errors are reported under AddModes. The checks read the stored
                    // state, not the state after RemoveModes, so removing Tone while adding
                    // LoopBack in one command still fails if Tone is currently on.
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o => o.Id == x.AbonentId && !o.HasLoopBack))
                        .When(x => x.AddModes.HasLoop() || x.AddModes.HasTone() || x.AddModes.HasTone2())
                        .OverridePropertyName(x => x.AddModes)
                        .WithMessage("У абонента включен режим обратной петли, другие режимы невозможны");

                    // нельзя одновременно обратная петля и некоторые другие режимы
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.Any(o =>
                            o.Id == x.AbonentId && !o.HasLoop && !o.HasTone && !o.HasTone2))
                        .When(x => x.AddModes.HasLoopBack())
                        .OverridePropertyName(x => x.AddModes)
                        .WithMessage("Нельзя включить режим обратной петли если уже вклюен тон или петля");

                    // если включаем обратную петлю то режим оператора должен быть выключен
                    RuleFor(x => x)
                        .Must(x => _domainStore.Abonents.All(o =>
                            o.Id != x.AbonentId || o.OperatorMode == OperatorToAbonentMode.Disabled))
                        .When(x => x.AddModes.HasLoopBack())
                        .OverridePropertyName(x => x.AddModes)
                        .WithMessage("У абонента включен режим связи с оператором");
                });
        }
    }
}
