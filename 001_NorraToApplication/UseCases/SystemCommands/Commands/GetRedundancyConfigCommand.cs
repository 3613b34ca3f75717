/*
 * Reads the redundancy configuration of the server chosen by the Server role through the system
 * client. Failures are not thrown: the handler returns the exception text with a null config, so
 * callers must check errorMessage. The validator has no rules.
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
    public class GetRedundancyConfigCommand : IRequest<(string errorMessage, RedundancyConfig config)>
    {
        public RedundancyRole Server { get; set; }
    }
    
    /// <summary>
    /// Генеалогия нодов
    /// </summary>
    public class GetRedundancyConfigCommandHandler : IRequestHandler<GetRedundancyConfigCommand, (string errorMessage, RedundancyConfig config)>
    {
        private readonly ISynapseSystemClient _systemClient;

        public GetRedundancyConfigCommandHandler(ISynapseSystemClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// On success the client's tuple is passed through as is; on any exception the error text
        /// is the full Exception.ToString output, including the type and stack trace.
        /// </summary>
        public async Task<(string errorMessage, RedundancyConfig config)> Handle(GetRedundancyConfigCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _systemClient.GetConfig(request.Server);
            }
            catch (Exception e)
            {
                return (e.ToString(), null);
            }
        }
    }

    public class GetRedundancyConfigCommandValidator : AbstractValidator<GetRedundancyConfigCommand>
    {
        public GetRedundancyConfigCommandValidator()
        {
        }
    }
}
