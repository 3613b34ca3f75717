/*
 * Drives the operator window's command panel. Each connection command forwards to the shared
 * matrix view model, and the matrix's state and Can* flags decide what runs and whether the button
 * is enabled. A selection change in the matrix makes the panel re-query those enabled states, and
 * a hover change replaces the info message. The microphone commands send ChangeOperatorModeCommand
 * through MediatR for the abonent selected on the monitoring panel and report failures in message
 * boxes. UnbindEvents detaches the panel from the matrix events when it is discarded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Панель команд окна оператора: соединения абонентов матрицы, поиск, режим микрофона.
    /// </summary>
    public class CommandVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly ILogger<CommandVM> _logger;
        private readonly OperatorMatrixVM _matrixModel;

        /// <summary>
        /// Defaults to push-to-talk mode.
        /// </summary>
        private MicrophoneModeValue _microphoneMode = MicrophoneModeValue.PushToTalk;
        private string _searchText;
        private string _infoMessage;

        /// <summary>
        /// Хранилище: индикатор ошибок устройств подписывается на его устройства
        /// </summary>
        public DomainStore Store { get; }

        /// <summary>
        /// Панель контроля, выбранный абонент которой получает микрофон оператора
        /// </summary>
        public OperatorMonitoringVM MonitoringModel { get; set; }

        public delegate void OnChangeModeDelegate();
        public event OnChangeModeDelegate OnChangeMode;

        public DelegateCommand ConnectCommand { get; }
        public DelegateCommand CreateConferenceCommand { get; }
        public DelegateCommand CreateGroupCommand { get; }
        public DelegateCommand DisconnectCommand { get; }
        public DelegateCommand LockCommand { get; }
        public DelegateCommand UnlockCommand { get; }
        public DelegateCommand ResetCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand SearchCommand { get; }
        public DelegateCommand ActivateMicrophoneCommand { get; }
        public DelegateCommand OffMicrophoneCommand { get; }

        public MicrophoneModeValue MicrophoneMode
        {
            get => _microphoneMode;
            set => SetProperty(ref _microphoneMode, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set => SetProperty(ref _infoMessage, value);
        }

        public CommandVM(IMediator mediatr, DomainStore store, ILogger<CommandVM> logger, OperatorMatrixVM matrixModel)
        {
            _mediatr = mediatr;
            Store = store;
            _logger = logger;
            _matrixModel = matrixModel;

            // The matrix state decides what the single Connect button does. While a conference or
            // a group is being created, it completes that operation; in any other state it makes a
            // plain connection. The button is enabled only while CanConnect is true.
            ConnectCommand = new DelegateCommand(async _ =>
            {
                switch (_matrixModel.State)
                {
                    case OperatorMatrixState.CreatingConference:
                        await _matrixModel.ConnectAsConference();
                        break;
                    case OperatorMatrixState.CreatingGroup:
                        await _matrixModel.ConnectAsGroup();
                        break;
                    default:
                        await _matrixModel.Connect();
                        break;
                }
            }, _ => _matrixModel.CanConnect);
            CreateConferenceCommand = new DelegateCommand(_ => _matrixModel.CreateConference(), _ => _matrixModel.CanCreateConference);
            CreateGroupCommand = new DelegateCommand(_ => _matrixModel.CreateGroup(), _ => _matrixModel.CanCreateGroup);
            DisconnectCommand = new DelegateCommand(async _ => await _matrixModel.Disconnect(), _ => _matrixModel.CanDisconnect);
            LockCommand = new DelegateCommand(async _ => await _matrixModel.LockConnection(), _ => _matrixModel.CanBlock);
            UnlockCommand = new DelegateCommand(async _ => await _matrixModel.UnlockConnection(), _ => _matrixModel.CanUnLock);
            ResetCommand = new DelegateCommand(_ => _matrixModel.Reset(), _ => _matrixModel.CanReset);
            CancelCommand = new DelegateCommand(_ => _matrixModel.Cancel(), _ => _matrixModel.CanCancel);
            // Search returns a count or null. Null clears the message; a count of 3 gives a
            // message ending in 3.
            SearchCommand = new DelegateCommand(_ =>
            {
                var found = _matrixModel.Search(SearchText);
                InfoMessage = found == null ? "" : "Найдено абонентов: " + found;
            });

            // Both microphone commands act on the same selected abonent: activating switches it to
            // Dialog, and turning the microphone off switches it back to Listen.
            ActivateMicrophoneCommand = new DelegateCommand(async _ => await ChangeOperatorMode(OperatorToAbonentMode.Dialog));
            OffMicrophoneCommand = new DelegateCommand(async _ => await ChangeOperatorMode(OperatorToAbonentMode.Listen));

            // These subscriptions let the matrix reach this panel until UnbindEvents removes them.
            _matrixModel.OnSelectedChange += MatrixModel_OnSelectedChange;
            _matrixModel.OnOveredChange += MatrixModel_OnOveredChange;
        }

        /// <summary>
        /// Выход из режима окна (завершение конфигурации поля): окно закрывается
        /// </summary>
        public void ChangeMode()
        {
            OnChangeMode?.Invoke();
        }

        public void UnbindEvents()
        {
            _matrixModel.OnSelectedChange -= MatrixModel_OnSelectedChange;
            _matrixModel.OnOveredChange -= MatrixModel_OnOveredChange;
        }

        /// <summary>
        /// Buttons re-evaluate CanExecute only when CanExecuteChanged is raised, so each
        /// matrix-bound command is raised after the selection changes. Search and the microphone
        /// commands have no matrix predicate and are not raised here.
        /// </summary>
        private void MatrixModel_OnSelectedChange()
        {
            ConnectCommand.RaiseCanExecuteChanged();
            CreateConferenceCommand.RaiseCanExecuteChanged();
            CreateGroupCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
            LockCommand.RaiseCanExecuteChanged();
            UnlockCommand.RaiseCanExecuteChanged();
            ResetCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only the text is used; the message type is ignored.
        /// </summary>
        private void MatrixModel_OnOveredChange(string info, MessageType messageType = MessageType.Info)
        {
            InfoMessage = info;
        }

        /// <summary>
        /// Микрофон оператора (push-to-talk): разговор с выбранным на панели контроля абонентом - режим "диалог",
        /// выключение микрофона - возврат к прослушиванию
        /// </summary>
        private async Task ChangeOperatorMode(OperatorToAbonentMode mode)
        {
            // With no monitoring panel, no selected item or no domain object, nobody can receive
            // the microphone, so the call does nothing.
            var abonent = MonitoringModel?.SelectedItem?.DomainObject;
            if (abonent == null)
            {
                return;
            }

            try
            {
                await _mediatr.Send(new ChangeOperatorModeCommand { AbonentId = abonent.Id, Mode = mode });
            }
            catch (ValidationException ex)
            {
                // Validation and business-logic exceptions carry text meant for the operator and
                // are shown as they are. Only unexpected exceptions are logged and replaced by a
                // generic message.
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error change operator microphone");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
