/*
 * Makes a stored board the active one. The handler looks the board up in the DomainStore, saves it
 * through the local persistent settings, and then marks it as current in the store. All of this
 * runs synchronously, so Handle returns a task that has already completed. Any failure is wrapped
 * in a BusinessLogicException.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Services;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class SetBoardForUseCommandHandler : IRequestHandler<SetBoardForUseCommand, Unit>
    {
        private readonly ILogger<SetBoardForUseCommandHandler> _logger;
        private readonly DomainStore _domainStore;
        private readonly ILocalPersistentSettings _localPersistentSettings;

        public SetBoardForUseCommandHandler(
            ILogger<SetBoardForUseCommandHandler> logger,
            DomainStore domainStore,
            ILocalPersistentSettings localPersistentSettings)
        {
            _logger = logger;
            _domainStore = domainStore;
            _localPersistentSettings = localPersistentSettings;
        }

        public Task<Unit> Handle(SetBoardForUseCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var targetBoard = _domainStore.Boards.GetById(request.BoardId);
                // Settings are written before the store is switched. If saving throws, the current
                // board stays as it was. If SetCurrentBoard throws, the settings have already been
                // saved.
                _localPersistentSettings.SaveOperatorBoardSettings(targetBoard);
                _domainStore.Boards.SetCurrentBoard(targetBoard);
            }
            catch (Exception e)
            {
                throw new BusinessLogicException("Ошибка сохранения конфигурации поля к дальнейшему использованию операторами", e);
            }

            // Nothing is awaited, so the Unit result is wrapped in a finished task.
            return Task.FromResult(Unit.Value);
        }
    }
}
