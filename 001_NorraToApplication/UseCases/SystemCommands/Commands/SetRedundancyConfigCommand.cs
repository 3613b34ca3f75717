/*
 * Sends a redundancy configuration to the server chosen by the Server role through the system
 * client, returning the client's string result. Exceptions are turned into that same string
 * instead of being thrown, and the validator has no rules, so a null config reaches the client.
 */
namespace NorraTo.Application.UseCases.SystemCommands.Commands
{
    using global::System;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Domain.Models.Redundancy;
    using Domain.Models.Redundancy.Enums;
    using FluentValidation;
    using MediatR;
    using Services.SynapseService;

    /// <summary>
    /// Генеалогия нодов
    /// </summary>
    public class SetRedundancyConfigCommand : IRequest<string>
    {
        public RedundancyRole Server { get; set; }
        public RedundancyConfig RedundancyConfig { get; set; }
    }

    /// <summary>
    /// Генеалогия нодов
    /// </summary>
    public class SetRedundancyConfigCommandHandler : IRequestHandler<SetRedundancyConfigCommand, string>
    {
        private readonly ISynapseSystemClient _systemClient;

        public SetRedundancyConfigCommandHandler(ISynapseSystemClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// On failure the returned string is Exception.ToString, including the stack trace, and
        /// arrives in the same channel as the client's own result.
        /// </summary>
        public async Task<string> Handle(SetRedundancyConfigCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _systemClient.PutRedundancyConfig(request.Server, request.RedundancyConfig);
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }

    public class SetRedundancyConfigCommandValidator : AbstractValidator<SetRedundancyConfigCommand>
    {
        public SetRedundancyConfigCommandValidator()
        {
        }
    }
}
