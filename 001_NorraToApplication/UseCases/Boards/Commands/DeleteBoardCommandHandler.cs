/*
 * Passes the board id to the synapse service for deletion and returns Unit. Any failure is
 * rethrown as a BusinessLogicException that keeps the original exception as its inner exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Services;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class DeleteBoardCommandHandler : IRequestHandler<DeleteBoardCommand, Unit>
    {
        private readonly ILogger<DeleteBoardCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public DeleteBoardCommandHandler(ILogger<DeleteBoardCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(DeleteBoardCommand request, CancellationToken cancellationToken)
        {

            try
            {
                // The handler itself does no existence check and no in-use check;
                // DeleteBoardCommandValidator holds those rules, and this line sends the id as
                // given.
                await _synapseService.DeleteBoard(request.Id);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка удаления конфигурации поля", e);
            }

            return Unit.Value;
        }
    }
}
