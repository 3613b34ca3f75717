/*
 * Asks the Synapse service to drop every technical connection at once through
 * ISynapseService.HangAllIntercomConnections. The command has no fields, so its validator has no
 * rules. Any failure in the call is rethrown as a BusinessLogicException with the original inside.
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
    /// Команда на разрыв всех технических соединений
    /// </summary>
    public class IntercomHangAllCommand : IRequest
    {
    }

    public class IntercomHangAllCommandHandler : IRequestHandler<IntercomHangAllCommand>
    {
        private readonly ISynapseService _synapseService;

        public IntercomHangAllCommandHandler(ISynapseService synapseService)
        {
            _synapseService = synapseService;
        }

        public async Task<Unit> Handle(IntercomHangAllCommand request, CancellationToken cancellationToken)
        {
            // The try covers only the service call, so Unit.Value is returned only when that call
            // completed.
            try
            {
                await _synapseService.HangAllIntercomConnections();
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка разрыва технических соединений", e);
            }

            return Unit.Value;
        }
    }

    public class IntercomHangAllCommandValidator : AbstractValidator<IntercomHangAllCommand>
    {
    }
}
