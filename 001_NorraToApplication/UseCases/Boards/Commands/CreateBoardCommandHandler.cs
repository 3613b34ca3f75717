/*
 * Turns a CreateBoardCommand into an OperatorBoard made of a SwitchBoard and a ControlBoard and
 * hands it to the synapse service. The handler returns whatever string CreateBoard gives back. Any
 * failure while building or sending the board reaches the caller as a BusinessLogicException, with
 * the original exception kept as its inner exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class CreateBoardCommandHandler : IRequestHandler<CreateBoardCommand, string>
    {
        private readonly ILogger<CreateBoardCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public CreateBoardCommandHandler(ILogger<CreateBoardCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<string> Handle(CreateBoardCommand request, CancellationToken cancellationToken)
        {
            try
            {
                OperatorBoard targetBoard;
                // The id is fixed to the all-zero Guid text and is not generated here, so the
                // string the caller gets is only what CreateBoard returns.
                string id = Guid.Empty.ToString();
                // EnableSwitchBoard comes before EnableControlBoard in this constructor call,
                // which is not their order in the command. Swapping these two bool arguments would
                // still compile and would silently swap the flags.
                targetBoard = new OperatorBoard(
                    id,
                    request.Title,
                    new SwitchBoard(request.SwitchBoardRowsCount, request.SwitchBoardColumnsCount, request.SwitchBoardAbonentPlaceHolders),
                    new ControlBoard(request.ControlBoardRowsCount, request.ControlBoardColumnsCount, request.ControlBoardTotalElementsCount, request.ControlBoardVuAbonents, request.ControlBoardMode, request.ControlBoardTitle),
                    request.EnableSwitchBoard,
                    request.EnableControlBoard,
                    request.CanControlBoardEdit);


                return await _synapseService.CreateBoard(targetBoard);
            }
            catch (Exception e)
            {
                // Wraps constructor errors as well as service errors, so callers see a single
                // exception type for every failure to create a board.
                throw new BusinessLogicException("Ошибка создания поля конфигурации", e);
            }
        }
    }
}
