/*
 * Reads the redundancy state of the server chosen by the Server role through the system client.
 * Failures are not thrown: the handler returns the exception text with a null state, so callers
 * must check errorMessage. The validator has no rules.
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
    public class GetRedundancyStateCommand : IRequest<(string errorMessage, RedundancyState state)>
    {
        public RedundancyRole Server { get; set; }
    }
    
    /// <summary>
    /// Генеалогия нодов
    /// </summary>
    public class GetRedundancyStateCommandHandler : IRequestHandler<GetRedundancyStateCommand, (string errorMessage, RedundancyState state)>
    {
        private readonly ISynapseSystemClient _systemClient;

        public GetRedundancyStateCommandHandler(ISynapseSystemClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// On success the client's tuple is passed through unchanged; on any exception the error
        /// text is Exception.ToString, including the type and stack trace.
        /// </summary>
        public async Task<(string errorMessage, RedundancyState state)> Handle(GetRedundancyStateCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _systemClient.GetState(request.Server);
            }
            catch (Exception e)
            {
                return (e.ToString(), null);
            }
        }
    }

    public class GetRedundancyStateCommandValidator : AbstractValidator<GetRedundancyStateCommand>
    {
        public GetRedundancyStateCommandValidator()
        {
        }
    }
}
