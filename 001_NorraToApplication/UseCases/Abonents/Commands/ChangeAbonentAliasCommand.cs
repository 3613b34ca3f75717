/*
 * Changes the operator-given alias of one abonent held in DomainStore. The validator checks that
 * the Id matches an abonent in the store. The handler then clones that abonent and applies the new
 * alias to the clone. It calls ISynapseService.UpdateAbonent only if the clone no longer equals
 * the original. The abonent object in the store is not modified here, and any failure on the way
 * surfaces as a BusinessLogicException.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Команда для изменения псевдонима абонента 
    /// </summary>
    public class ChangeAbonentAliasCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, по которому будет произведено обновление конфигурации
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Псевдоним номера абонента, заданный оператором
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Переопределение для вывода в лог
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serializes the whole command, Id and Alias, so a log line shows the full request.
            var json = JsonConvert.SerializeObject(this);
            return $"ChangeAbonentAliasCommand: {json}";
        }
    }

    /// <summary>
    /// Обработчик команды изменения псевдонима абонента <see cref="ChangeAbonentAliasCommand"/>.
    /// </summary>
    public class ChangeAbonentAliasCommandHandler : IRequestHandler<ChangeAbonentAliasCommand>
    {
        private readonly ILogger<ChangeAbonentAliasCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ChangeAbonentAliasCommandHandler(
            ILogger<ChangeAbonentAliasCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _domainStore = domainStore;
            _synapseService = synapseService;
        }

        /// <inheritdoc />
        public async Task<Unit> Handle(ChangeAbonentAliasCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var oldAbonent = _domainStore.Abonents.GetById(request.Id);
                // The alias is set on a clone so the stored abonent stays untouched and can serve
                // as the baseline for the comparison below.
                var abonent = oldAbonent.Clone();
                abonent.UpdateAlias(request.Alias);
                // When the new alias leaves the copy equal to the original, for example when the
                // same alias is sent again, the service is not called and the command ends early.
                if (oldAbonent.Equals(abonent))
                {
                    _logger.LogTrace("Псевдоним абонета не изменился. Заканчиваем выполнение команды");
                    return Unit.Value;
                }
                
                await _synapseService.UpdateAbonent(abonent);
            }
            catch (Exception e)
            {
                // Every exception from the lookup, the cloning or the service call is wrapped, so
                // callers see one exception type with the cause kept as the inner exception.
                throw new BusinessLogicException($"Ошибка обновления абонента (установка псевдонима)", e);
            }

            return Unit.Value;
        }
    }

    /// <summary>
    /// Валидатор для <see cref="ChangeAbonentAliasCommand" />
    /// </summary>
    public class ChangeAbonentAliasCommandValidator : AbstractValidator<ChangeAbonentAliasCommand>
    {
        private readonly DomainStore _domainStore;

        public ChangeAbonentAliasCommandValidator(
            DomainStore domainStore)
        {
            _domainStore = domainStore;

            // A command whose Id matches no abonent in the store fails validation with this
            // message, before the handler runs its lookup.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x))
                .WithMessage("Абонент с заданным идентификатором не найден");
        }
    }
}
