/*
 * Renames or recolors an existing group. The handler takes the group from DomainStore, applies the
 * new values to a clone and compares the clone with the stored group. When they are equal it
 * returns without calling the service; otherwise it sends the clone to the synapse service.
 * UpdateGroupCommandValidator requires a non-empty id and name and a group with that id in the
 * store.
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
    public class UpdateGroupCommand : IRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int? Color { get; set; }
        
        public override string ToString() => $"{nameof(UpdateGroupCommand)}: " + JsonConvert.SerializeObject(this);
    }

    public class UpdateGroupCommandHandler :
        IRequestHandler<UpdateGroupCommand>
    {
        private readonly ILogger<UpdateGroupCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UpdateGroupCommandHandler(
            ILogger<UpdateGroupCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(
            UpdateGroupCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // Existence of the id is checked by the validator, not here.
                var group = _domainStore.Groups.GetById(request.Id);
                // The update is applied to the clone, so the handler itself never changes the
                // stored group, and that group stays available to compare against the changed
                // state.
                var clone = group.Clone();
                clone.Update(request.Name, request.Color);
                // ошибки быть не должно, поэтому не проверяем
                // isChanged - но защита на будующее
                if (group.Equals(clone))
                {
                    // Group.Equals finds no difference after the update, so the service is never
                    // called for an update that changes nothing.
                    _logger.LogTrace("Группа не изменилась. Заканчиваем выполнение команды");
                    return Unit.Value;
                }
                
                
                // The service receives the updated clone, not the group taken from the store.
                await _synapseService.UpdateGroup(clone);
            }
            catch (System.Exception ex)
            {
                // Failures from the lookup, clone, update or service call all become a
                // BusinessLogicException.
                throw new BusinessLogicException("Ошибка обновления группы", ex);
            }

            return Unit.Value;
        }
    }
    
    public class  UpdateGroupCommandValidator : AbstractValidator<UpdateGroupCommand>
    {
        private readonly DomainStore _domainStore;

        public UpdateGroupCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор группы");
            RuleFor(x => x.Name).NotEmpty().WithMessage("Не указано название группы");
            // As in DeleteGroupCommandValidator, the When guard keeps an empty id from also
            // producing the "not found" message.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Groups.Any(o => o.Id == x))
                .WithMessage("Группа с заданным идентификатором не найдена")
                .When(x => !string.IsNullOrEmpty(x.Id));

        }
        
    }
}
