/*
 * Replaces one abonent's list of allowed intercom connections. The handler takes the abonent from
 * the DomainStore and clones it. It puts the requested list on the clone and compares the clone
 * with the stored original. Only a real difference is sent to the Synapse service; any failure is
 * rethrown as a BusinessLogicException.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class ChangeAbonentIntercomConnectionHandler : IRequestHandler<ChangeAbonentIntercomConnectionCommand, Unit>
    {
        private readonly ILogger<ChangeAbonentIntercomConnectionHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeAbonentIntercomConnectionHandler(
            ILogger<ChangeAbonentIntercomConnectionHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeAbonentIntercomConnectionCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var oldAbonent = _domainStore.Abonents.GetById(request.Id);
                // The stored abonent is never modified here; only the clone receives the new list,
                // so the comparison below sees old against new.
                var newAbonent = oldAbonent.Clone();
                newAbonent.UpdateIntercomAbonents(request.IntercomAbonents);

                // An unchanged list ends the command without a service call; the abonent's Equals
                // defines whether the lists count as equal.
                if (oldAbonent.Equals(newAbonent))
                {
                    _logger.LogTrace("Cписок разрешенных интерком соединений абонета не изменился. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateAbonent(newAbonent);
            }
            catch (Exception ex)
            {
                // Every exception raised inside the try, including one from the service update, is
                // wrapped with the original kept as the inner exception.
                throw new BusinessLogicException("Ошибка обновления абонента (обновление списка разрешенных интерком соединений)", ex);
            }

            return Unit.Value;
        }
    }
}
