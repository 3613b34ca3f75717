/*
 * Defines a MediatR request that ends an intercom connection with an abonent, its handler and a
 * validator. The validator checks, in order and stopping at the first failure, that the Id is
 * non-empty, that it matches an abonent in DomainStore.IntercomAbonents, and that the abonent's
 * call state is not Off. The handler takes only ISynapseService, passes the Id to
 * HangIntercomConnection and wraps any failure in a BusinessLogicException.
 */
namespace NorraTo.Application.UseCases.Intercom.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using FluentValidation;

    using MediatR;

    using Microsoft.Extensions.Logging;

    using Newtonsoft.Json;

    using NorraTo.Application.Exceptions;
    using NorraTo.Application.Services.SynapseService;
    using NorraTo.Application.Store;
    using NorraTo.Domain.Models;

    /// <summary>
    /// Команда на разрыв соединения с абонентом
    /// </summary>
    public class IntercomHangCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, с которым требуется разорвать соединение
        /// </summary>
        public string Id { get; set; }
    }

    public class IntercomHangCommandHandler : IRequestHandler<IntercomHangCommand>
    {
        private readonly ISynapseService _synapseService;

        public IntercomHangCommandHandler(ISynapseService synapseService)
        {
            _synapseService = synapseService;
        }

        public async Task<Unit> Handle(IntercomHangCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The Id is passed as received, with no store lookup in the handler.
                await _synapseService.HangIntercomConnection(request.Id);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception.
                throw new BusinessLogicException("Ошибка разрыва технического соединения", e);
            }

            return Unit.Value;
        }
    }

    public class IntercomHangCommandValidator : AbstractValidator<IntercomHangCommand>
    {
        private readonly DomainStore _store;

        public IntercomHangCommandValidator(DomainStore store)
        {
            _store = store;

            // The last rule passes when every abonent with this Id has a CallState other than Off.
            // For example, if the single matching abonent has CallState Off, the rule fails with
            // "С данным абонентом нет соединения". Because of the cascade, this rule runs only
            // after the existence check has passed.
            RuleFor(x => x.Id).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty()
                              .WithMessage("Не указан идентификатор абонента для технического соединения")
                              .Must(x => _store.IntercomAbonents.Any(a => a.Id == x))
                              .WithMessage("Абонент для технического соединения с заданным идентификатором не найден")
                              .Must(x => _store.IntercomAbonents.All(a => a.Id != x || a.CallState != IntercomCallState.Off))
                              .WithMessage("С данным абонентом нет соединения");
        }
    }
}
