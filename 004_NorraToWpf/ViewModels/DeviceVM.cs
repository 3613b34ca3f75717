/*
 * Backs a device row in the settings list and its properties window. It copies the device's title
 * and comment into editable properties, wraps each abonent in a DeviceAbonentVM, and sends update,
 * reset and abonent-edit commands through MediatR. Results are reported through events rather than
 * message boxes: OnFinished after a successful save, and per-field or common error events on
 * failure. The constructor subscribes to the device's Changed event, and Close detaches it and
 * every abonent wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Устройство: элемент списка настроек и модель окна DevicePropertyWindow (название, комментарий, сброс, абоненты).
    /// </summary>
    public class DeviceVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<DeviceVM> _logger;

        public delegate void OnFinishedDelegate();
        public event OnFinishedDelegate OnFinished;

        public delegate void OnErrorDelegate(string errorMessage);
        public event OnErrorDelegate OnDisplayNameError;
        public event OnErrorDelegate OnCommentError;
        public event OnErrorDelegate OnCommonError;

        public Device Device { get; private set; }

        private string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        public List<DeviceAbonentVM> Abonents { get; private set; }

        public DeviceAbonentVM SelectedAbonent { get; set; }

        /// <summary>
        /// A new list is built from the store on every read.
        /// </summary>
        public List<Group> Groups => _store.Groups.ToList();

        public ICommand SaveCommand { get; set; }
        public ICommand ResetCommand { get; set; }

        public DeviceVM(IMediator mediatr, DomainStore store, ILogger<DeviceVM> logger, Device device)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;

            Device = device;
            Device.Changed.Event += UpdateDeviceData;
            DisplayName = device.Title;
            Comment = device.Comment;
            // The wrappers are created once here; abonents added to the device later are not
            // wrapped.
            Abonents = device.Abonents.Select(x => new DeviceAbonentVM(x)).ToList();

            // The window is told to finish only when the save succeeded. On failure Send has
            // already raised the error events, and the window stays open.
            SaveCommand = new AsyncCommand(async () =>
            {
                if (await Send(new UpdateDeviceCommand { Id = Device.Id, Title = DisplayName, Comment = Comment }))
                    OnFinished?.Invoke();
            }, null);

            ResetCommand = new AsyncCommand(async () =>
            {
                // Reset's result is ignored; its errors still reach the error events.
                await Send(new ResetDeviceCommand { Id = Device.Id });
            }, null);
        }

        /// <summary>
        /// Raising a change for Device lets bindings on the device's own properties refresh as
        /// well. DisplayName and Comment are overwritten, replacing unsaved edits.
        /// </summary>
        private void UpdateDeviceData(Device sender, EventArgs args)
        {
            DisplayName = sender.Title;
            Comment = sender.Comment;
            OnPropertyChanged(nameof(Device));
        }

        /// <summary>
        /// Сохраняет изменения выбранного абонента (UpdateAbonentCommand).
        /// </summary>
        public async void EditAbonent()
        {
            // With nothing selected nothing is sent. Send catches every exception from the MediatR
            // call, so a failure ends up in the error events rather than escaping this async void
            // method.
            var abonent = SelectedAbonent;
            if (abonent == null)
                return;

            await Send(new UpdateAbonentCommand
            {
                Id = abonent.Abonent.Id,
                Group = abonent.Group,
                Title = abonent.Title,
                Alias = abonent.Alias,
                Comment = abonent.Comment,
                ShowGroup = abonent.ShowGroup,
                ShowAlias = abonent.ShowAlias,
                IsLoggingEnabled = abonent.IsLoggingEnabled
            });
        }

        private async Task<bool> Send(IRequest command)
        {
            try
            {
                await _mediatr.Send(command);
                return true;
            }
            catch (ValidationException ex)
            {
                // Each flag lets only the first error for its field through: two Title errors
                // raise OnDisplayNameError once, with the first message. Matching is by the
                // property-name strings Title and Comment, so errors with those names from
                // UpdateAbonentCommand go to the same events.
                var displayNameError = false;
                var commentError = false;
                var commonError = false;
                foreach (var error in ex.Errors)
                {
                    switch (error.PropertyName)
                    {
                        case nameof(UpdateDeviceCommand.Title):
                            if (displayNameError) continue;
                            OnDisplayNameError?.Invoke(error.ErrorMessage);
                            displayNameError = true;
                            break;
                        case nameof(UpdateDeviceCommand.Comment):
                            if (commentError) continue;
                            OnCommentError?.Invoke(error.ErrorMessage);
                            commentError = true;
                            break;
                        default:
                            if (commonError) continue;
                            OnCommonError?.Invoke(error.ErrorMessage);
                            commonError = true;
                            break;
                    }
                }
                return false;
            }
            catch (BusinessLogicException ex)
            {
                OnCommonError?.Invoke(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                // The command's type name is logged so the failing request can be identified.
                _logger.LogError(ex, "Error at {Command}", command.GetType().Name);
                OnCommonError?.Invoke("Извините, непредвиденная ошибка! Повторите попытку позднее.");
                return false;
            }
        }

        public void Close()
        {
            Device.Changed.Event -= UpdateDeviceData;
            foreach (var abonent in Abonents)
                abonent.Close();
        }
    }
}
