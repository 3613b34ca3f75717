/*
 * Updates an intercom group on the Synapse service. The handler copies Id, Name, Description and
 * Abonents into a new SynIntercomGroup, sends it with ISynapseService.UpdateIntercomGroup and
 * rethrows any failure as a BusinessLogicException. The validator requires a non-empty Id that
 * names a group in DomainStore.SynIntercomGroups and a non-empty Name; Description and Abonents
 * are left unchecked.
 */
namespace NorraTo.Application.UseCases.SynIntercom.Commands
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Domain.Models;
    using Exceptions;
    using FluentValidation;
    using MediatR;
    using Newtonsoft.Json;
    using Services.SynapseService;
    using Store;

    public class UpdateIntercomGroupCommand : IRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SynIntercomGroupAbonent> Abonents { get; set; }

        /// <summary>
        /// Serializes the whole command with Json.NET, abonent list included, giving text such as
        /// UpdateIntercomGroupCommand: {"Id":"g1","Name":"A",...}.
        /// </summary>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(UpdateIntercomGroupCommand)}: {json}";
        }
    }

    public class UpdateIntercomGroupCommandHandler : IRequestHandler<UpdateIntercomGroupCommand>
    {
        private readonly ISynapseService _synapseService;

        public UpdateIntercomGroupCommandHandler(ISynapseService synapseService)
        {
            _synapseService = synapseService;
        }

        public async Task<Unit> Handle(UpdateIntercomGroupCommand request, CancellationToken cancellationToken)
        {
            try
            {
                await _synapseService.UpdateIntercomGroup(new SynIntercomGroup(request.Id, request.Name, request.Description, request.Abonents));
            }
            catch (global::System.Exception e)
            {
                throw new BusinessLogicException("Ошибка изменения интерком группы", e);
            }

            return Unit.Value;
        }
    }

    public class UpdateIntercomGroupCommandValidator : AbstractValidator<UpdateIntercomGroupCommand>
    {
        public UpdateIntercomGroupCommandValidator(DomainStore domainStore)
        {
            RuleFor(x => x.Id).NotEmpty().WithMessage("Не указан идентификатор интерком группы");
            // The When guard skips the lookup for an empty Id, so only the NotEmpty message
            // appears. Because the two rules are separate, a cascade setting on either one would
            // not achieve this.
            RuleFor(x => x.Id)
                .Must(x => domainStore.SynIntercomGroups.Any(o => o.Id == x))
                .WithMessage("Интерком группа с заданным идентификатором не найдена")
                .When(x => !string.IsNullOrEmpty(x.Id));
            RuleFor(x => x.Name).NotEmpty().WithMessage("Не указано название интерком группы");
        }
    }
}
