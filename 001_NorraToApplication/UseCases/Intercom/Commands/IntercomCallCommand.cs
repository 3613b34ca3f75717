/*
 * Asks the Synapse service to open a technical connection with one intercom abonent. The validator
 * checks Id against the DomainStore's intercom abonents. The handler passes Id to
 * ISynapseService.CreateIntercomConnection and replaces any failure with a BusinessLogicException
 * that keeps the original as its inner exception.
 */
namespace NorraTo.Application.UseCases.Intercom.Commands
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using FluentValidation;

    using MediatR;

    using NorraTo.Application.Exceptions;
    using NorraTo.Application.Services.SynapseService;
    using NorraTo.Application.Store;

    /// <summary>
    /// Команда на установку технического соединения с абонентом
    /// </summary>
    public class IntercomCallCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, с которым требуется установить соединение
        /// </summary>
        public string Id { get; set; }
    }

    public class IntercomCallCommandHandler : IRequestHandler<IntercomCallCommand>
    {
        private readonly ISynapseService _synapseService;

        public IntercomCallCommandHandler(ISynapseService synapseService)
        {
            _synapseService = synapseService;
        }

        public async Task<Unit> Handle(IntercomCallCommand request, CancellationToken cancellationToken)
        {
            // Any exception from the service, whatever its type, becomes the same user-facing
            // message, so the details survive only in InnerException.
            try
            {
                await _synapseService.CreateIntercomConnection(request.Id);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка установки технического соединения", e);
            }

            return Unit.Value;
        }
    }

    public class IntercomCallCommandValidator : AbstractValidator<IntercomCallCommand>
    {
        public IntercomCallCommandValidator(DomainStore store)
        {
            // Cascade(CascadeMode.Stop) ends the chain when NotEmpty fails, so a null or empty Id
            // gives one message and never reaches the store lookup.
            RuleFor(x => x.Id).Cascade(CascadeMode.Stop).NotEmpty()
                              .WithMessage("Не указан идентификатор абонента для технического соединения")
                              .Must(x => store.IntercomAbonents.Any(a => a.Id == x))
                              .WithMessage("Абонент для технического соединения с заданным идентификатором не найден");
        }
    }
}
