/*
 * Switches the tone of technical connections through ISynapseService.IntercomTurnTone, passing the
 * command's single flag unchanged. The validator is empty because any bool is acceptable. A
 * failing call surfaces as a BusinessLogicException wrapping the original error.
 */
namespace NorraTo.Application.UseCases.Intercom.Commands
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using FluentValidation;

    using MediatR;

    using NorraTo.Application.Exceptions;
    using NorraTo.Application.Services.SynapseService;

    /// <summary>
    /// Команда на включение/отключение тона технических соединений
    /// </summary>
    public class IntercomTurnToneCommand : IRequest
    {
        /// <summary>
        /// Forwarded as is; both true and false are valid values.
        /// </summary>
        public bool ToneEnable { get; set; }
    }

    public class IntercomTurnToneCommandHandler : IRequestHandler<IntercomTurnToneCommand>
    {
        private readonly ISynapseService _synapseService;

        public IntercomTurnToneCommandHandler(ISynapseService synapseService)
        {
            _synapseService = synapseService;
        }

        public async Task<Unit> Handle(IntercomTurnToneCommand request, CancellationToken cancellationToken)
        {
            try
            {
                await _synapseService.IntercomTurnTone(request.ToneEnable);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка переключения тона", e);
            }

            return Unit.Value;
        }
    }

    public class IntercomTurnToneCommandValidator : AbstractValidator<IntercomTurnToneCommand>
    {
    }
}
