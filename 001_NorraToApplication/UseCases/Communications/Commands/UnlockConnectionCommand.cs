/*
 * Defines a request naming a communication by id, and a validator that checks the id against the
 * abonents currently held in DomainStore. ToString serializes the whole request for logging.
 */
namespace NorraTo.Application.UseCases.Communications.Commands
{
    using global::System.Linq;
    using FluentValidation;
    using MediatR;
    using Newtonsoft.Json;
    using Store;

    public class UnlockConnectionCommand : IRequest
    {
        public string CommunicationId { get; set; }


        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(UnlockConnectionCommand)}: {json}";
        }
    }

    public class UnlockConnectionCommandValidator : AbstractValidator<UnlockConnectionCommand>
    {
        private readonly DomainStore _domainStore;

        public UnlockConnectionCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            // The chained rules require a non-empty id, an abonent whose communication has that
            // id, and that this communication is blocked; abonents without a communication are
            // skipped by the null-conditional check. An id matching an unblocked communication
            // passes the second rule and fails the third.
            RuleFor(x => x.CommunicationId)
                .NotEmpty().WithMessage("Не указан идентификатор соединения")
                .Must(x => _domainStore.Abonents.Any(a => a.Communication?.Id == x))
                .WithMessage("Соединение с заданным идентификатором не найдено")
                .Must(x => _domainStore.Abonents.Any(a => a.Communication?.Id == x && a.Communication.IsBlocked))
                .WithMessage("Соединение с заданным идентификатором не заблокировано");

        }
    }
}
