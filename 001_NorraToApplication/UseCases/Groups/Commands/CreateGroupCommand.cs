/*
 * Creates a group through the synapse service from a name and an optional color, and returns the
 * string the service gives back. CreateGroupCommandValidator requires a non-empty name, while the
 * handler passes the values on without checking them. The command overrides Equals and GetHashCode
 * so that two commands with the same Name and Color count as equal.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorraTo.Application.Store;
using FluentValidation;

namespace NorraTo.Application.UseCases.Groups.Commands
{
    public class CreateGroupCommand : IRequest<string>
    {
        public string Name { get; set; }
        public int? Color { get; set; }
        
        public override string ToString() => $"{nameof(CreateGroupCommand)}: " + JsonConvert.SerializeObject(this);
        
        /// <summary>
        /// Value equality: two commands with Name "A" and Color null are equal, and a Color of 1
        /// against null makes them unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CreateGroupCommand command &&
                   Name == command.Name &&
                   Color == command.Color;
        }

        /// <summary>
        /// Combines both fields with a fixed seed and multiplier. Overflow wraps in the default
        /// unchecked context, and a null Name or Color adds 0. Commands that are equal under Equals
        /// always get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 97887982;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Color);
            return hashCode;
        }
    }
    public class CreateGroupCommandHandler :
        IRequestHandler<CreateGroupCommand, string>
    {
        private readonly ILogger<CreateGroupCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public CreateGroupCommandHandler(
            ILogger<CreateGroupCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<string> Handle(
            CreateGroupCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // Color is passed on as-is and may be null.
                return await _synapseService.CreateGroup(request.Name, request.Color);
            }
            catch (System.Exception ex)
            {
                // Every failure from the service becomes a BusinessLogicException that keeps the
                // cause as its inner exception.
                throw new BusinessLogicException("Ошибка создания группы", ex);
            }
        }
    }

    public class  CreateGroupCommandValidator : AbstractValidator<CreateGroupCommand>
    {
        public CreateGroupCommandValidator()
        {
            // For strings, NotEmpty rejects null, empty and whitespace-only names.
            RuleFor(x => x.Name).NotEmpty().WithMessage("Не указано название группы");
        }
    }
}
