/*
 * Loads and edits the redundancy state of the server whose role is fixed at construction. Load
 * sends GetRedundancyStateCommand, stores the returned state and seeds Params with its
 * ServerState, so the editor opens on the current value. Save sends whatever Params holds through
 * SetRedundancyStateCommand, so Load has to succeed with a non-null state before Save has anything
 * to send.
 */
using MediatR;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using NorraTo.Domain.Models.Redundancy;
using NorraTo.Domain.Models.Redundancy.Enums;
using System;
using System.Threading.Tasks;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Состояние резервирования сервера A или B
    /// </summary>
    public class EditRedundancyParamsDialogVM : ViewModelBase
    {
        private readonly IMediator _mediatr;

        public RedundancyRole Server { get; }

        /// <summary>
        /// Every value of ServerState, rebuilt from the enum on each read.
        /// </summary>
        public Array ServerStates => Enum.GetValues(typeof(ServerState));

        private RedundancyState _state;
        public RedundancyState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        private RedundancyParams _params;
        public RedundancyParams Params
        {
            get => _params;
            set => SetProperty(ref _params, value);
        }

        public EditRedundancyParamsDialogVM(IMediator mediatr, RedundancyRole server)
        {
            _mediatr = mediatr;
            Server = server;
        }

        /// <summary>
        /// Читает состояние сервера; возвращает текст ошибки или null
        /// </summary>
        public async Task<string> Load()
        {
            var (errorMessage, state) = await _mediatr.Send(new GetRedundancyStateCommand { Server = Server });
            State = state;
            // When the read fails and the state is null, Params keeps its previous value.
            if (state != null)
                Params = new RedundancyParams { ServerState = state.ServerState };
            return errorMessage;
        }

        /// <summary>
        /// Задаёт новое состояние сервера; возвращает текст ошибки или null
        /// </summary>
        public Task<string> Save()
        {
            return _mediatr.Send(new SetRedundancyStateCommand { Server = Server, RedundancyParams = Params });
        }
    }
}
