/*
 * Applies a full board configuration from an UpdateBoardCommand. The handler takes the stored
 * board from the DomainStore and clones it. It pushes every requested value onto the clone: title,
 * visibility, editing, switch board size and placeholders, then control board VU abonents, size,
 * mode and title. Only if the clone then differs from the stored board is it sent to the Synapse
 * service. Errors come out as a BusinessLogicException.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class UpdateBoardCommandHandler : IRequestHandler<UpdateBoardCommand, Unit>
    {
        private readonly ILogger<UpdateBoardCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public UpdateBoardCommandHandler(
            ILogger<UpdateBoardCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(UpdateBoardCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var oldBoard = _domainStore.Boards.GetById(request.Id);
                // All edits go to the clone, so oldBoard still reflects the stored state when the
                // two are compared below.
                var newBoard = oldBoard.Clone(true);

                newBoard.ChangeTitle(request.Title);
                newBoard.ChangeBoardsVisibility(request.EnableControlBoard, request.EnableSwitchBoard);
                newBoard.ChangeBoardEditing(request.CanControlBoardEdit);

                // The switch board is resized before its placeholders are replaced, while the
                // control board gets its VU abonents before its resize; each step sees the result
                // of the previous one.
                newBoard.SwitchBoard.Resize(request.SwitchBoardRowsCount, request.SwitchBoardColumnsCount);
                newBoard.SwitchBoard.SetNewAbonentPlaceHolders(request.SwitchBoardAbonentPlaceHolders);
                newBoard.ControlBoard.SetNewVuAbonents(request.ControlBoardVuAbonents);
                newBoard.ControlBoard.Resize(
                    request.ControlBoardRowsCount,
                    request.ControlBoardColumnsCount,
                    request.ControlBoardTotalElementsCount);
                newBoard.ControlBoard.ChangeMode(request.ControlBoardMode);
                newBoard.ControlBoard.ChangeTitle(request.ControlBoardTitle);

                // Every value is set even if unchanged; this comparison decides whether anything
                // actually differs, and if nothing does, no update is sent.
                if (oldBoard.Equals(newBoard))
                {
                    _logger.LogTrace("В конфигурации поля ничего не поменялось. Заканчиваем выполнение команды");
                    return Unit.Value;
                }

                await _synapseService.UpdateBoard(newBoard);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the board methods or the service call is wrapped,
                // with the original as the inner exception.
                throw new BusinessLogicException("Ошибка обновления поля конфигурации", ex);
            }

            return Unit.Value;
        }
    }
}
