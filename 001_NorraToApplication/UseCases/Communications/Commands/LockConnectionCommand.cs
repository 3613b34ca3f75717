/*
 * Blocks a connection by id. The validator requires the id to be non-empty, to belong to some
 * abonent's connection in DomainStore, and to be not yet blocked, with each check running only
 * after the previous one passes. The handler then calls the synapse service's LockConnection and
 * wraps any failure.
 */
using System;
using System.Linq;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    public class LockConnectionCommandValidator : AbstractValidator<LockConnectionCommand>
    {
        private readonly DomainStore _domainStore;
        public LockConnectionCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.CommunicationId)
                .NotEmpty()
                .WithMessage("Не указан идентификатор соединения")
                .DependentRules(() =>
                {
                    RuleFor(x => x.CommunicationId).Must(x => _domainStore.Abonents.Any(a => a.Communication?.Id == x)).WithMessage("Соединение с заданным идентификатором не найдено")
                    .DependentRules(() =>
                    {
                        // Passes when at least one abonent holding this connection sees it as
                        // unblocked; if every matching abonent's connection is blocked, the lock
                        // is refused.
                        RuleFor(x => x.CommunicationId).Must(x => _domainStore.Abonents.Any(a => a.Communication?.Id == x && !a.Communication.IsBlocked))
                        .WithMessage("Соединение с заданным идентификатором уже заблокировано");
                    });
                });
        }
    }
    public class LockConnectionCommand : IRequest
    {
        public string CommunicationId { get; set; }
        /// <summary>
        /// Gives "LockConnectionCommand: " followed by the JSON of its properties, for example
        /// {"CommunicationId":"c1"}.
        /// </summary>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"LockConnectionCommand: {json}";
        }
    }

    public class LockConnectionCommandHandler : IRequestHandler<LockConnectionCommand, Unit>
    {
        private readonly ILogger<LockConnectionCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public LockConnectionCommandHandler(ILogger<LockConnectionCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(LockConnectionCommand request, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed to the service, and any exception from the
            // service becomes BusinessLogicException with the original kept as the inner
            // exception.
            try
            {
                await _synapseService.LockConnection(request.CommunicationId);
            }
            catch (Exception ex)
            {
                throw new BusinessLogicException("Ошибка блокировки соединения", ex);
            }
            return Unit.Value;
        }
    }
}
