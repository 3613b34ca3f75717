/*
 * Backs the administrator settings screen. Five observable lists mirror DomainStore sub-stores:
 * they are filled once in the constructor and rebuilt from scratch whenever a sub-store raises its
 * change event. Add and edit actions open modal property windows built through ViewModelFactory.
 * Removals, board creation, copying and activation, device availability and software updates send
 * MediatR requests through Send, which holds IsSaving true for the duration of the call and
 * reports failures in message boxes. IsSaving also shows a wait cursor and re-queries the async
 * commands' CanExecute. Close has to be called when the screen goes away to detach from store and
 * board events and to close the item view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Boards.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Application.UseCases.Groups.Commands;
using NorraTo.Application.UseCases.SynIntercom.Commands;
using NorraTo.Application.UseCases.Users.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Настройки администратора: пользователи, группы, конфигурации поля, устройства и интерком группы.
    /// Списки берутся из DomainStore и обновляются по его событиям.
    /// </summary>
    public class SettingsVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<SettingsVM> _logger;
        private readonly ViewModelFactory _vmFactory;

        /// <summary>
        /// Getter-only collections that are cleared and refilled in place, so bindings keep the
        /// same instances across refreshes.
        /// </summary>
        public ObservableCollection<UserVM> Users { get; } = new ObservableCollection<UserVM>();
        public ObservableCollection<GroupVM> Groups { get; } = new ObservableCollection<GroupVM>();
        public ObservableCollection<OperatorBoard> Boards { get; } = new ObservableCollection<OperatorBoard>();
        public ObservableCollection<DeviceVM> Devices { get; } = new ObservableCollection<DeviceVM>();
        public ObservableCollection<IntercomGroupVM> IntercomGroups { get; } = new ObservableCollection<IntercomGroupVM>();

        /// <summary>
        /// Plain auto-properties with no change notification. Commands read them when executed and
        /// do nothing while they are null.
        /// </summary>
        public UserVM SelectedUser { get; set; }
        public GroupVM SelectedGroup { get; set; }
        public OperatorBoard SelectedBoard { get; set; }
        public DeviceVM SelectedDevice { get; set; }
        public IntercomGroupVM SelectedIntercomGroup { get; set; }

        /// <summary>
        /// Used as the title of both a new board and a copied board; the copy does not take the
        /// source board's title.
        /// </summary>
        private string _newBoardTitle;
        public string NewBoardTitle
        {
            get => _newBoardTitle;
            set => SetProperty(ref _newBoardTitle, value);
        }

        private List<DeviceVM> _deviceSelectedItems = new List<DeviceVM>();
        /// <summary>
        /// The setter raises a change for SelectedAbonentItems but not for DeviceSelectedItems
        /// itself. The list also preselects devices in the software-update filter window.
        /// </summary>
        public List<DeviceVM> DeviceSelectedItems
        {
            get => _deviceSelectedItems;
            set
            {
                _deviceSelectedItems = value;
                OnPropertyChanged(nameof(SelectedAbonentItems));
            }
        }

        /// <summary>
        /// Flattens the abonents of every selected device into one list, rebuilt on each read.
        /// </summary>
        public List<DeviceAbonentVM> SelectedAbonentItems => DeviceSelectedItems.SelectMany(x => x.Abonents).ToList();

        public ICommand AddUserCommand { get; }
        public ICommand EditUserCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand RemoveUserCommand { get; }

        public ICommand AddGroupCommand { get; }
        public ICommand EditGroupCommand { get; }
        public ICommand RemoveGroupCommand { get; }

        public ICommand AddBoardCommand { get; }
        public ICommand CopyBoardCommand { get; }
        public ICommand EditBoardCommand { get; }
        public ICommand RemoveBoardCommand { get; }
        public ICommand UseBoardCommand { get; }

        public ICommand EditDeviceCommand { get; }
        public ICommand SwitchDeviceAvailabilityCommand { get; }
        public ICommand RemoveDeviceCommand { get; }
        public ICommand UpdateDeviceSoftwareCommand { get; }

        public ICommand AddIntercomGroupCommand { get; }
        public ICommand EditIntercomGroupCommand { get; }
        public ICommand RemoveIntercomGroupCommand { get; }

        public SettingsVM(IMediator mediatr, DomainStore store, ILogger<SettingsVM> logger, ViewModelFactory vmFactory)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;
            _vmFactory = vmFactory;

            // Add passes a null user. Edit and password change differ only in the second argument
            // passed to CreateUserVM.
            AddUserCommand = new DelegateCommand(_ => new UserPropertyWindow(_vmFactory.CreateUserVM(null, false)).ShowDialog());
            EditUserCommand = new DelegateCommand(_ =>
            {
                if (SelectedUser != null)
                    new UserPropertyWindow(_vmFactory.CreateUserVM(SelectedUser.User, false)).ShowDialog();
            });
            ChangePasswordCommand = new DelegateCommand(_ =>
            {
                if (SelectedUser != null)
                    new UserPropertyWindow(_vmFactory.CreateUserVM(SelectedUser.User, true)).ShowDialog();
            });
            // Removal sends the delete request without a confirmation dialog. Failures are
            // reported by Send, and the command is gated on IsSaving.
            RemoveUserCommand = new AsyncCommand(async () =>
            {
                if (SelectedUser != null)
                    await Send(new DeleteUserCommand { Id = SelectedUser.User.Id });
            }, () => !IsSaving);

            AddGroupCommand = new DelegateCommand(_ => new GroupPropertyWindow(_vmFactory.CreateGroupVM(null)).ShowDialog());
            EditGroupCommand = new DelegateCommand(_ =>
            {
                if (SelectedGroup != null)
                    new GroupPropertyWindow(_vmFactory.CreateGroupVM(SelectedGroup.Group)).ShowDialog();
            });
            RemoveGroupCommand = new AsyncCommand(async () =>
            {
                if (SelectedGroup != null)
                    await Send(new DeleteGroupCommand { Id = SelectedGroup.Group.Id });
            }, () => !IsSaving);

            AddBoardCommand = new AsyncCommand(async () =>
            {
                // Новое поле: одна ячейка коммутационного поля и одна - поля контроля; раскладку задаёт изменение поля
                await Send(new CreateBoardCommand
                {
                    Title = NewBoardTitle,
                    SwitchBoardRowsCount = 1,
                    SwitchBoardColumnsCount = 1,
                    SwitchBoardAbonentPlaceHolders = new List<AbonentPlaceHolder> { new AbonentPlaceHolder() },
                    ControlBoardRowsCount = 1,
                    ControlBoardColumnsCount = 1,
                    ControlBoardTotalElementsCount = 1,
                    ControlBoardVuAbonents = new List<string>(),
                    ControlBoardTitle = "",
                    ControlBoardMode = ControlBoardMode.Simple,
                    EnableControlBoard = true,
                    EnableSwitchBoard = true,
                    CanControlBoardEdit = true
                });
            }, () => !IsSaving);
            // The selected board is captured once, so every field of the request comes from the
            // same board. Placeholders are recreated per abonent and the VU abonent list is copied
            // with ToList rather than shared.
            CopyBoardCommand = new AsyncCommand(async () =>
            {
                var board = SelectedBoard;
                if (board == null)
                    return;

                await Send(new CreateBoardCommand
                {
                    Title = NewBoardTitle,
                    SwitchBoardRowsCount = board.SwitchBoard.RowsCount,
                    SwitchBoardColumnsCount = board.SwitchBoard.ColumnsCount,
                    SwitchBoardAbonentPlaceHolders = board.SwitchBoard.AbonentPlaceHolders.Select(x => new AbonentPlaceHolder(x.Abonent)).ToList(),
                    ControlBoardRowsCount = board.ControlBoard.RowsCount,
                    ControlBoardColumnsCount = board.ControlBoard.ColumnsCount,
                    ControlBoardTotalElementsCount = board.ControlBoard.TotalElementsCount,
                    ControlBoardVuAbonents = board.ControlBoard.VuAbonents.ToList(),
                    ControlBoardTitle = board.ControlBoard.Title,
                    ControlBoardMode = board.ControlBoard.Mode,
                    EnableControlBoard = board.EnableControlBoard,
                    EnableSwitchBoard = board.EnableSwitchBoard,
                    CanControlBoardEdit = board.CanControlBoardEdit
                });
            }, () => !IsSaving);
            // Board layout is edited in an OperatorWindow opened in configuration-only mode, not
            // in a property window.
            EditBoardCommand = new DelegateCommand(_ =>
            {
                if (SelectedBoard != null)
                    EditBoard(SelectedBoard);
            });
            RemoveBoardCommand = new AsyncCommand(async () =>
            {
                if (SelectedBoard != null)
                    await Send(new DeleteBoardCommand { Id = SelectedBoard.Id });
            }, () => !IsSaving);
            UseBoardCommand = new AsyncCommand(async () =>
            {
                if (SelectedBoard != null)
                    await Send(new SetBoardForUseCommand { BoardId = SelectedBoard.Id });
            }, () => !IsSaving);

            EditDeviceCommand = new DelegateCommand(_ =>
            {
                if (SelectedDevice != null)
                    new DevicePropertyWindow(_vmFactory, SelectedDevice.Device).ShowDialog();
            });
            // Sends the opposite of the device's current Enabled value, so each run toggles
            // availability.
            SwitchDeviceAvailabilityCommand = new AsyncCommand(async () =>
            {
                if (SelectedDevice != null)
                    await Send(new ChangeDeviceAvailabilityCommand { Id = SelectedDevice.Device.Id, Enabled = !SelectedDevice.Device.Enabled });
            }, () => !IsSaving);
            RemoveDeviceCommand = new AsyncCommand(async () =>
            {
                if (SelectedDevice != null)
                    await Send(new DeleteDeviceCommand { Id = SelectedDevice.Device.Id });
            }, () => !IsSaving);
            UpdateDeviceSoftwareCommand = new AsyncCommand(UpdateDeviceSoftware, () => !IsSaving);

            AddIntercomGroupCommand = new DelegateCommand(_ => new IntercomGroupPropertyWindow(_vmFactory.CreateIntercomGroupVM(null)).ShowDialog());
            EditIntercomGroupCommand = new DelegateCommand(_ =>
            {
                if (SelectedIntercomGroup != null)
                    new IntercomGroupPropertyWindow(_vmFactory.CreateIntercomGroupVM(SelectedIntercomGroup.IntercomGroup)).ShowDialog();
            });
            RemoveIntercomGroupCommand = new AsyncCommand(async () =>
            {
                if (SelectedIntercomGroup != null)
                    await Send(new DeleteIntercomGroupCommand { Id = SelectedIntercomGroup.IntercomGroup.Id });
            }, () => !IsSaving);

            // The handlers are called directly with the sub-store as sender so the lists are
            // filled before any change event arrives. Boards and devices get null arguments
            // because their handlers do not read them.
            RefreshUsers(_store.Users, EventArgs.Empty);
            RefreshGroups(_store.Groups, EventArgs.Empty);
            RefreshBoards(_store.Boards, null);
            RefreshDevices(_store.Devices, null);
            RefreshIntercomGroups(_store.SynIntercomGroups, EventArgs.Empty);

            // These subscriptions must be mirrored in Close; otherwise the store would keep
            // calling into this view model after the screen is gone.
            _store.Users.Changed.Event += RefreshUsers;
            _store.Groups.Changed.Event += RefreshGroups;
            _store.Boards.Changed.Event += RefreshBoards;
            _store.Devices.ChangedFullList.Event += RefreshDevices;
            _store.SynIntercomGroups.Changed.Event += RefreshIntercomGroups;
        }

        private bool _isSaving;
        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                Mouse.OverrideCursor = _isSaving ? Cursors.Wait : null;
                // Every IsSaving-gated AsyncCommand has to be listed here, or its enabled state
                // will not refresh when saving starts or ends. The setter raises no
                // PropertyChanged for IsSaving itself.
                foreach (var command in new[] { RemoveUserCommand, RemoveGroupCommand, AddBoardCommand, CopyBoardCommand, RemoveBoardCommand, UseBoardCommand,
                                                SwitchDeviceAvailabilityCommand, RemoveDeviceCommand, UpdateDeviceSoftwareCommand, RemoveIntercomGroupCommand })
                    (command as AsyncCommand)?.RaiseCanExecuteChanged();
            }
        }

        private void EditBoard(OperatorBoard board)
        {
            new OperatorWindow(_store, _vmFactory.CreateOperatorMatrixManager(board, openOnlyConfig: true), openOnlyConfig: true).ShowDialog();
        }

        private async Task UpdateDeviceSoftware()
        {
            // Two dialogs in a row: the update file, then the device filter preloaded with the
            // current device selection. Cancelling either one aborts. The device ids sent come
            // from the filter window, not from DeviceSelectedItems.
            var fileDialog = new OpenFileDialog { Title = "Файл обновления ПО устройств" };
            if (fileDialog.ShowDialog() != true)
                return;

            var filterWindow = new DevicesFilterWindow(_vmFactory.CreateDevicesFilterVM());
            filterWindow.SelectedDevices = DeviceSelectedItems.Select(x => x.Device).ToList();
            if (filterWindow.ShowDialog() != true)
                return;

            await Send(new UpdateDeviceVersionCommand
            {
                filePath = fileDialog.FileName,
                devices = filterWindow.SelectedDevices.Select(x => x.Id).ToList()
            });
        }

        /// <summary>
        /// IsSaving is set before the await and cleared in finally, so it resets even on failure.
        /// It is a plain bool rather than a counter. The request's response is discarded.
        /// </summary>
        private async Task Send<TResponse>(IRequest<TResponse> command)
        {
            try
            {
                IsSaving = true;
                await _mediatr.Send(command);
            }
            catch (ValidationException ex)
            {
                // Only the first validation error is shown to the user.
                MessageBox.Show(ex.Errors.First().ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException ex)
            {
                // Причину отказа сервера (например, группа ещё назначена абонентам) несёт вложенное исключение.
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.Message + "\n" + ex.InnerException.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // The log entry names the request type so the failing command can be identified.
                _logger.LogError(ex, "Error at {Command}", command.GetType().Name);
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Old item view models are closed before the list is cleared, then one new view model is
        /// created per store entry.
        /// </summary>
        private void RefreshUsers(UsersSubStore sender, EventArgs args)
        {
            foreach (var item in Users)
                item.Close();
            Users.Clear();
            foreach (var user in sender)
                Users.Add(_vmFactory.CreateUserVM(user, false));
        }

        private void RefreshGroups(GroupsSubStore sender, EventArgs args)
        {
            foreach (var item in Groups)
                item.Close();
            Groups.Clear();
            foreach (var group in sender)
                Groups.Add(_vmFactory.CreateGroupVM(group));
        }

        /// <summary>
        /// Boards are listed as domain objects, not wrapped. Each refresh unsubscribes from the
        /// previous boards before subscribing to the new ones, so no board ends up with duplicate
        /// handlers.
        /// </summary>
        private void RefreshBoards(OperatorBoardsSubStore sender, OperatorBoardsSubStoreChangedEventArgs args)
        {
            foreach (var board in Boards)
                board.Changed.Event -= BoardChanged;
            Boards.Clear();
            foreach (var board in sender)
            {
                board.Changed.Event += BoardChanged;
                Boards.Add(board);
            }
        }

        // Название поля меняется в самом OperatorBoard: список строится заново
        private void BoardChanged(OperatorBoard sender, EventArgs args)
        {
            // Rebuilds the whole list from the store, which also re-subscribes to every board.
            RefreshBoards(_store.Boards, null);
        }

        /// <summary>
        /// Devices follow the store's full-list event and read GetFullList, unlike the other lists,
        /// which enumerate their sub-store directly.
        /// </summary>
        private void RefreshDevices(DevicesSubStore sender, DevicesSubStoreChangedEventArgs args)
        {
            foreach (var item in Devices)
                item.Close();
            Devices.Clear();
            foreach (var device in sender.GetFullList())
                Devices.Add(_vmFactory.CreateDeviceVM(device));
        }

        private void RefreshIntercomGroups(SynIntercomGroupsSubStore sender, EventArgs args)
        {
            foreach (var item in IntercomGroups)
                item.Close();
            IntercomGroups.Clear();
            foreach (var group in sender)
                IntercomGroups.Add(_vmFactory.CreateIntercomGroupVM(group));
        }

        /// <summary>
        /// Undoes the constructor's store subscriptions, detaches from each board's Changed event
        /// and closes every item view model. The lists themselves are left filled.
        /// </summary>
        public void Close()
        {
            _store.Users.Changed.Event -= RefreshUsers;
            _store.Groups.Changed.Event -= RefreshGroups;
            _store.Boards.Changed.Event -= RefreshBoards;
            _store.Devices.ChangedFullList.Event -= RefreshDevices;
            _store.SynIntercomGroups.Changed.Event -= RefreshIntercomGroups;

            foreach (var item in Users)
                item.Close();
            foreach (var item in Groups)
                item.Close();
            foreach (var board in Boards)
                board.Changed.Event -= BoardChanged;
            foreach (var item in Devices)
                item.Close();
            foreach (var item in IntercomGroups)
                item.Close();
        }
    }
}
