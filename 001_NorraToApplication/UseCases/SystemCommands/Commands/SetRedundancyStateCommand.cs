/*
 * Sends redundancy parameters to the server chosen by the Server role through the system client,
 * returning the client's string result. Exceptions are turned into that string instead of being
 * thrown, and the validator has no rules, so null parameters reach the client.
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
    public class SetRedundancyStateCommand : IRequest<string>
    {
        public RedundancyRole Server { get; set; }
        public RedundancyParams RedundancyParams { get; set; }
    }

    /// <summary>
    /// Генеалогия нодов
    /// </summary>
    public class SetRedundancyStateCommandHandler : IRequestHandler<SetRedundancyStateCommand, string>
    {
        private readonly ISynapseSystemClient _systemClient;

        public SetRedundancyStateCommandHandler(ISynapseSystemClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// On failure the returned string is Exception.ToString, including the stack trace, and
        /// arrives in the same channel as the client's own result.
        /// </summary>
        public async Task<string> Handle(SetRedundancyStateCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _systemClient.PutRedundancyParams(request.Server, request.RedundancyParams);
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }

    public class SetRedundancyStateCommandValidator : AbstractValidator<SetRedundancyStateCommand>
    {
        public SetRedundancyStateCommandValidator()
        {
        }
    }
}
