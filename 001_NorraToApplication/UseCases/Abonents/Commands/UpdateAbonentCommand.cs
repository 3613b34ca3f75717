/*
 * Updates an abonent's descriptive fields and logging flag by sending a modified copy to the
 * synapse service. The handler clones the stored abonent, applies the request values to the clone,
 * and returns early when the clone still equals the original, so an unchanged request makes no
 * service call. Failures are wrapped in BusinessLogicException. The validator first requires an
 * Id, then checks that an abonent with it exists.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using System.Linq;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class UpdateAbonentCommand : IRequest
    {
        public string Id { get; set; }

        public Group Group { get; set; }

        public string Title { get; set; }

        public string Alias { get; set; }

        public string Comment { get; set; }

        public bool ShowGroup { get; set; }

        public bool ShowAlias { get; set; }

        public bool IsLoggingEnabled { get; set; }

        public override string ToString()
        {
            var value = JsonConvert.SerializeObject(this);

            return $"UpdateAbonentCommand: {value}";
        }
    }

    // MODEL
    // -----
    public class UpdateAbonentCommandHandler : IRequestHandler<UpdateAbonentCommand>
    {
        private readonly ILogger<UpdateAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UpdateAbonentCommandHandler(ILogger<UpdateAbonentCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(UpdateAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var target = _domainStore.Abonents.GetById(request.Id);

                var updTarget = target.Clone();
                // Request values are passed straight through with no merging against the current
                // abonent here.
                updTarget.Update(request.Group
                    , request.Title
                    , request.Alias
                    , request.Comment
                    , request.ShowGroup
                    , request.ShowAlias
                );
                // The logging flag is applied before the equality check, so a request that only
                // toggles logging still counts as a change.
                updTarget.EnableLogging(request.IsLoggingEnabled);

                if (target.Equals(updTarget))
                {
                    _logger.LogTrace("В абоненте ничего не поменялось. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateAbonent(updTarget);
            }
            catch (Exception e)
            {
                // Wraps any error, including an unknown Id from GetById, keeping the original as
                // the inner exception.
                throw new BusinessLogicException("Ошибка обновления абонента", e);
            }

            return Unit.Value;
        }
    }

    // VALIDATOR
    // ---------
    public class UpdateAbonentCommandValidator : AbstractValidator<UpdateAbonentCommand>
    {
        private readonly DomainStore _domainStore;
        public UpdateAbonentCommandValidator(DomainStore domainStore)
        {
            _domainStore = domainStore;

            RuleFor(x => x.Id)
                .NotEmpty().WithMessage("Не указан идентификатор абонента");

            // The existence rule runs only for a non-empty Id, so an empty Id yields just the
            // NotEmpty message, while an unknown Id such as "x1" yields only the not-found
            // message.
            RuleFor(x => x.Id)
                .Must(x => _domainStore.Abonents.Any(o => o.Id == x)).WithMessage("Абонент с заданным идентификатором не найден")
                .When(x => !string.IsNullOrEmpty(x.Id));
        }

    }
}
