/*
 * Creates an intercom group from a name, a description and a list of abonents, returning the
 * string the synapse service returns. The handler forwards the request fields unchanged and wraps
 * any failure in BusinessLogicException; the validator only requires a name. Equals and
 * GetHashCode give the command value equality in which the order of abonents does not matter.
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
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Services.SynapseService;
    using Store;

    public class CreateIntercomGroupCommand : IRequest<string>
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SynIntercomGroupAbonent> Abonents { get; set; }

        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(CreateIntercomGroupCommand)}: {json}";
        }

        /// <summary>
        /// Two commands are equal when name and description match, the abonent counts match, and
        /// every abonent of this command has an equal one, by ==, in the other. The check runs in
        /// one direction only, so lists a, a, b and a, b, b count as equal. Abonents must be
        /// non-null on both sides, or Count throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CreateIntercomGroupCommand command))
                return false;
            else
            {
                if (this.Name != command.Name)
                    return false;
                if (this.Description != command.Description)
                    return false;
                if (this.Abonents.Count != command.Abonents.Count)
                    return false;
                if (!this.Abonents.TrueForAll(abonent => command.Abonents.Exists(abonent2 => abonent == abonent2)))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Name and Description are mixed in by multiply-and-add with wrapping overflow. Each
        /// distinct abonent then adds its AbonentId hash, and since addition does not depend on
        /// order, reordered lists give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 53223912; // Suitably large magic number
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
                foreach (var abonent in Abonents.Distinct())
                {
                    hash += abonent.AbonentId.GetHashCode(); // Equals ignores the order of the abonents
                }
                return hash;
            }
        }
    }

    public class CreateIntercomGroupCommandHandler : IRequestHandler<CreateIntercomGroupCommand, string>
    {
        private readonly ILogger<CreateIntercomGroupCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public CreateIntercomGroupCommandHandler(ILogger<CreateIntercomGroupCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <summary>
        /// The service result is returned directly; any exception is wrapped with a fixed message
        /// and kept as the inner exception.
        /// </summary>
        public async Task<string> Handle(CreateIntercomGroupCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _synapseService.CreateIntercomGroup(request.Name, request.Description, request.Abonents);
            }
            catch (global::System.Exception e)
            {
                throw new BusinessLogicException("Ошибка создания интерком группы", e);
            }
        }
    }

    public class CreateIntercomGroupCommandValidator : AbstractValidator<CreateIntercomGroupCommand>
    {
        public CreateIntercomGroupCommandValidator()
        {
            // Description and Abonents are not validated, so either may be null or empty when the
            // handler runs.
            RuleFor(x => x.Name).NotEmpty().WithMessage("Не указано название интерком группы");
        }
    }
}
