using MediatR;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using NorraTo.Domain.Models.Redundancy;
using NorraTo.Domain.Models.Redundancy.Enums;
using System;
using System.Threading.Tasks;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Конфигурация резервирования сервера A или B
    /// </summary>
    public class EditRedundancyConfigDialogVM : ViewModelBase
    {
        private readonly IMediator _mediatr;

        public RedundancyRole Server { get; }

        /// <summary>
        /// Values for selection lists in the dialog.
        /// </summary>
        public Array RedundancyRoles => Enum.GetValues(typeof(RedundancyRole));

        public Array OperationModes => Enum.GetValues(typeof(ServerRunningMode));

        private RedundancyConfig _config;
        public RedundancyConfig Config
        {
            get => _config;
            set => SetProperty(ref _config, value);
        }

        public EditRedundancyConfigDialogVM(IMediator mediatr, RedundancyRole server)
        {
            _mediatr = mediatr;
            Server = server;
        }

        /// <summary>
        /// Читает конфигурацию с сервера; возвращает текст ошибки или null
        /// </summary>
        public async Task<string> Load()
        {
            // Config is replaced even when an error comes back, and Save sends whatever Config
            // then holds.
            var (errorMessage, config) = await _mediatr.Send(new GetRedundancyConfigCommand { Server = Server });
            Config = config;
            return errorMessage;
        }

        /// <summary>
        /// Записывает конфигурацию на сервер; возвращает текст ошибки или null
        /// </summary>
        public Task<string> Save()
        {
            // Sends the same Config instance that the dialog edits.
            return _mediatr.Send(new SetRedundancyConfigCommand { Server = Server, RedundancyConfig = Config });
        }
    }
}
