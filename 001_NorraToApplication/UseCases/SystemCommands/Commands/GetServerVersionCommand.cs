/*
 * Asks the system client for the version of the server chosen by the Server role. Errors come back
 * as a message paired with a null version instead of an exception. The validator has no rules.
 */
namespace NorraTo.Application.UseCases.SystemCommands.Commands
{
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Domain.Models.Redundancy;
    using Domain.Models.Redundancy.Enums;
    using FluentValidation;
    using MediatR;
    using Services.SynapseService;

    public class GetServerVersionCommand : IRequest<(string errorMessage, ServerVersion version)>
    {
        public RedundancyRole Server { get; set; }
    }

    public class GetServerVersionCommandHandler : IRequestHandler<GetServerVersionCommand, (string errorMessage, ServerVersion version)>
    {
        private readonly ISynapseSystemClient _systemClient;

        public GetServerVersionCommandHandler(ISynapseSystemClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// On success the client's tuple is returned as is; on any exception the message is the
        /// full Exception.ToString text and the version is null.
        /// </summary>
        public async Task<(string errorMessage, ServerVersion version)> Handle(GetServerVersionCommand request, CancellationToken cancellationToken)
        {
            try
            {
                return await _systemClient.GetServerVersion(request.Server);
            }
            catch (global::System.Exception e)
            {
                return (e.ToString(), null);
            }
        }
    }

    public class GetServerVersionCommandValidator : AbstractValidator<GetServerVersionCommand>
    {
        public GetServerVersionCommandValidator()
        {
        }
    }
}
