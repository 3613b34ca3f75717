/*
 * Deletes a group by id through the synapse service. DeleteGroupCommandValidator first requires
 * the id to be non-empty and to match a group already in DomainStore.Groups. The handler does not
 * repeat these checks; it relies on them and only wraps service failures in a
 * BusinessLogicException.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorraTo.Application.Store;
using FluentValidation;

namespace NorraTo.Application.UseCases.Groups.Commands
{
    /// <summary>
    /// A request with no result; MediatR returns Unit for it.
    /// </summary>
    public class DeleteGroupCommand : IRequest
    {
        public string Id { get; set; }

        public override string ToString() => $"{nameof(DeleteGroupCommand)}: " + JsonConvert.SerializeObject(this);
    }

    public class DeleteGroupCommandHandler : 
        IRequestHandler<DeleteGroupCommand>
    {
        private readonly ILogger<DeleteGroupCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public DeleteGroupCommandHandler(
            ILogger<DeleteGroupCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(
            DeleteGroupCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // No existence check here; an unknown id reaches the service unless the validator
                // has run.
                await _synapseService.DeleteGroup(request.Id);
            }
            catch (System.Exception ex)
            {
                throw new BusinessLogicException("Ошибка удаления группы", ex);
            }

            // Reached only when the service call completed without throwing.
            return Unit.Value;
        }
    }
    
    public class  DeleteGroupCommandValidator : AbstractValidator<DeleteGroupCommand>
    {
        private readonly DomainStore _domainStore;

        public DeleteGroupCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор группы");
            // The When guard skips the lookup for an empty id, so such a request gets only the
            // "not specified" message and not also the "not found" one.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Groups.Any(o => o.Id == x))
                .WithMessage("Группа с заданным идентификатором не найдена")
                .When(x => !string.IsNullOrEmpty(x.Id));

        }
        
    }
}
