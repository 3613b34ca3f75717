/*
 * Reads license information from the Synapse service and puts it into DomainStore.License with
 * SetLicense. Fetching and storing share one try block, so a failure in either is rethrown as a
 * BusinessLogicException. If the fetch fails, SetLicense is never called and the store keeps what
 * it had.
 */
namespace NorraTo.Application.UseCases.License.Commands
{
    using global::System;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Exceptions;
    using FluentValidation;
    using MediatR;
    using Services.SynapseService;
    using Store;

    /// <summary>
    /// Загрузить сведения о лицензии в хранилище
    /// </summary>
    public class LoadLicenseCommand : IRequest
    {
    }

    public class LoadLicenseCommandHandler : IRequestHandler<LoadLicenseCommand>
    {
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public LoadLicenseCommandHandler(ISynapseService synapseService, DomainStore domainStore)
        {
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(LoadLicenseCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The await completes before SetLicense is invoked, so the store receives the
                // finished result rather than a task.
                _domainStore.License.SetLicense(await _synapseService.GetLicenseInfo());
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка получения сведений о лицензии", e);
            }

            return Unit.Value;
        }
    }

    public class LoadLicenseCommandValidator : AbstractValidator<LoadLicenseCommand>
    {
    }
}
