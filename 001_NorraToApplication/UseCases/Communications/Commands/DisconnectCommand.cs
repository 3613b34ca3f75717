/*
 * Disconnects an existing connection by id. The validator checks the id against the connections
 * held by abonents in DomainStore and refuses a blocked one, and the handler asks the synapse
 * service to delete it. The command serialises itself to JSON for its text form.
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

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class DisconnectCommandValidator : AbstractValidator<DisconnectCommand>
    {
        private readonly DomainStore _domainStore;
        public DisconnectCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.CommunicationId)
                .NotEmpty()
                .WithMessage("Не указан идентификатор соединения")
                .DependentRules(() =>
                {
                    // A connection is found through any abonent whose Communication has this id;
                    // abonents without a connection give null and never match.
                    RuleFor(x => x.CommunicationId).Must(x => _domainStore.Abonents.Any(a => a.Communication?.Id == x))
                    .When(x => !string.IsNullOrEmpty(x.CommunicationId)).WithMessage("Соединение с заданным идентификатором не найдено")
                    .DependentRules(() => RuleFor(x => x.CommunicationId)

                        .Must(x => !_domainStore.Abonents.Where(a => a.Communication?.Id == x).FirstOrDefault().Communication.IsBlocked)
                        .WithMessage("Соединение заблокировано"));
                });
        }
    }
    public class DisconnectCommand : IRequest
    {
        public string CommunicationId { get; set; }
        /// <summary>
        /// Produces the type name followed by the JSON of its properties, for example
        /// DisconnectCommand: {"CommunicationId":"c1"}.
        /// </summary>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"DisconnectCommand: {json}";
        }
    }

    public class DisconnectCommandHandler : IRequestHandler<DisconnectCommand, Unit>
    {
        private readonly ILogger<DisconnectCommandHandler> _logger;
        private readonly DomainStore _domainStore;
        private readonly ISynapseService _synapseService;

        public DisconnectCommandHandler(ILogger<DisconnectCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(DisconnectCommand request, CancellationToken cancellationToken)
        {
            // Any failure from the service is rethrown as BusinessLogicException, keeping the
            // original as the inner exception.
            try
            {
                await _synapseService.DeleteConnection(request.CommunicationId);
            }
            catch (Exception ex)
            {
                throw new BusinessLogicException("Ошибка удаления соединения", ex);
            }
            return Unit.Value;
        }
    }
}
