/*
 * Stops the proxy process as a standalone request with no fields, calling the same
 * ShutdownProxyAsync that logout calls when the app exits. The validator has no rules.
 */
namespace NorraTo.Application.UseCases.SystemCommands.Commands
{
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Exceptions;
    using FluentValidation;
    using MediatR;
    using Microsoft.Extensions.Logging;
    using Services.SynapseService;

    /// <summary>
    /// Остановить Proxy процесс
    /// </summary>
    public class ShutdownProxyCommand : IRequest
    {
    }

    public class ShutdownProxyCommandHandler : IRequestHandler<ShutdownProxyCommand>
    {
        private readonly ILogger<ShutdownProxyCommand> _logger;
        private readonly ISynapseService _synapseService;

        public ShutdownProxyCommandHandler(ILogger<ShutdownProxyCommand> logger, ISynapseService synapseService)
        {
            _logger = logger;
            _synapseService = synapseService;
        }

        /// <summary>
        /// Unlike the logout path, there is no option here to ignore errors: any failure is wrapped
        /// in BusinessLogicException with the original as inner exception.
        /// </summary>
        public async Task<Unit> Handle(ShutdownProxyCommand request, CancellationToken cancellationToken)
        {
            try
            {
                await _synapseService.ShutdownProxyAsync();
            }
            catch (global::System.Exception e)
            {
                throw new BusinessLogicException("Ошибка остановки Proxy", e);
            }

            return Unit.Value;
        }
    }

    public class ShutdownProxyCommandValidator : AbstractValidator<ShutdownProxyCommand>
    {
        public ShutdownProxyCommandValidator()
        {
        }
    }
}
