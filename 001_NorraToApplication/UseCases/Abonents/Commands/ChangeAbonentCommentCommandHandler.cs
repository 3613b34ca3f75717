/*
 * Changes one abonent's comment. The handler looks the abonent up in the DomainStore, clones it
 * and sets the comment on the clone. It sends the clone to the Synapse service only when the clone
 * differs from the stored original. Any failure surfaces as a BusinessLogicException.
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
    public class ChangeAbonentCommentCommandHandler : IRequestHandler<ChangeAbonentCommentCommand, Unit>
    {
        private readonly ILogger<ChangeAbonentCommentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public ChangeAbonentCommentCommandHandler(
            ILogger<ChangeAbonentCommentCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(ChangeAbonentCommentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var oldAbonent = _domainStore.Abonents.GetById(request.Id);
                // Changes go to a clone so that oldAbonent keeps the stored state for the equality
                // check below.
                var newAbonent = oldAbonent.Clone();
                newAbonent.UpdateComment(request.Comment);

                // When nothing changed, the handler returns early without calling the service; the
                // abonent's own Equals decides what counts as unchanged.
                if (oldAbonent.Equals(newAbonent))
                {
                    _logger.LogTrace("Комментарии абонета не изменился. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateAbonent(newAbonent);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, clone, update or service call is rethrown
                // wrapped, with the original as the inner exception.
                throw new BusinessLogicException("Ошибка обновления абонента (установка комментария)", ex);
            }

            return Unit.Value;
        }
    }
}
