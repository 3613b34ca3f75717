/*
 * Deletes an intercom group by id through the synapse service. The validator requires a non-empty
 * id and that a group with that id exists in DomainStore. SynIntercomGroups is filled from the
 * initial state loaded at login, so existence is judged against the local copy, not the server.
 */
namespace NorraTo.Application.UseCases.SynIntercom.Commands
{
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Exceptions;
    using FluentValidation;
    using MediatR;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Services.SynapseService;
    using Store;

    public class DeleteIntercomGroupCommand : IRequest
    {
        public string Id { get; set; }

        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(DeleteIntercomGroupCommand)}: {json}";
        }
    }

    public class DeleteIntercomGroupCommandHandler : IRequestHandler<DeleteIntercomGroupCommand>
    {
        private readonly ILogger<DeleteIntercomGroupCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public DeleteIntercomGroupCommandHandler(ILogger<DeleteIntercomGroupCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <summary>
        /// Any service failure is wrapped in BusinessLogicException with the original as inner
        /// exception; on success the handler returns Unit.
        /// </summary>
        public async Task<Unit> Handle(DeleteIntercomGroupCommand request, CancellationToken cancellationToken)
        {
            try
            {
                await _synapseService.DeleteIntercomGroup(request.Id);
            }
            catch (global::System.Exception e)
            {
                throw new BusinessLogicException("Ошибка удаления интерком группы", e);
            }

            return Unit.Value;
        }
    }

    public class DeleteIntercomGroupCommandValidator : AbstractValidator<DeleteIntercomGroupCommand>
    {
        /// <summary>
        /// The existence rule runs only when the id is non-empty, so an empty id yields just the
        /// single missing-id message instead of also reporting a group that was not found.
        /// </summary>
        public DeleteIntercomGroupCommandValidator(DomainStore domainStore)
        {
            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор интерком группы");
            RuleFor(x => x.Id)
                .Must(x => domainStore.SynIntercomGroups.Any(o => o.Id == x))
                .WithMessage("Интерком группа с заданным идентификатором не найдена")
                .When(x => !string.IsNullOrEmpty(x.Id));
        }
    }
}
