/*
 * Represents one cell of an operator matrix that is bound to an AbonentPlaceHolder. It keeps the
 * cell's display state (name, group, alias, mode, availability, connection and signal flags) in
 * step with the domain abonent by subscribing to its device, abonent, connection, group and signal
 * events. Selection, hover, edit-finished and group changes are passed to the owner through
 * events. Alias, comment and mode changes are sent as MediatR commands, and errors are shown in
 * message boxes. The placeholder constructor and Replace attach the handlers and UnbindEvents
 * detaches them; Replace unbinds first, so a reused cell listens only to its new abonent.
 */
using System;
using FluentValidation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.Base;
using NorraTo.Wpf.ViewModels.Operator.Base;
using NorraTo.Wpf.Windows;
using NorraTo.Wpf.Windows.Operator;

namespace NorraTo.Wpf.ViewModels.Operator
{
    /// <summary>
    /// Name, GroupName, GroupColor, Alias, MouseOvered, CanControlBoardEdit and AbonentPlaceHolder
    /// are inherited from MatrixItemBaseVM; this class fills and refreshes them from the abonent.
    /// </summary>
    public class MatrixItemVM : MatrixItemBaseVM
    {
        /// <summary>
        /// Assigned only by the two-argument constructor, so the mode, alias, comment, property and
        /// level commands can reach the mediator only on cells built that way.
        /// </summary>
        private readonly IMediator _mediatr;
        private AbonentMode? _mode;
        /// <summary>
        /// Holds the exact Group instance that updateGroupData is attached to, so the handler can
        /// be detached from that instance even after the abonent has switched to another group.
        /// </summary>
        private Group _currentGroup;
        /// <summary>
        /// Holds the Signal instance that updateSignalData is attached to, for the same
        /// detach-later reason as _currentGroup.
        /// </summary>
        private Signal _currentSignal;
        private bool _hasInSignal;
        private bool _isAvailable;
        private bool _hasOutSignal;
        private bool _selected;
        private bool _canBeConnected;
        /// <summary>
        /// Companion monitoring item whose HasSignal and data properties are pushed from here; the
        /// setters of HasInSignal and HasOutSignal dereference it, so it must be non-null first.
        /// </summary>
        private OperatorMonitoringItemVM _abonentVM;

        public AbonentMode? Mode
        {
            get { return _mode; }
            set
            {
                // ContextMenu is raised as well because the menu disables the entry matching the
                // current mode and is rebuilt on each read.
                SetProperty(ref _mode, value);
                OnPropertyChanged("ContextMenu");
            }
        }


        public bool HasInSignal
        {
            get { return _hasInSignal; }
            set
            {
                SetProperty(ref _hasInSignal, value);
                // The companion's flag is the OR of both directions; e.g. in = true and out =
                // false gives HasSignal = true, and only both false clears it.
                AbonentVM.HasSignal = _hasInSignal || _hasOutSignal;
            }
        }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { SetProperty(ref _isAvailable, value); }
        }

        public bool IsSetted
        {
            // False both when no placeholder is attached and when the placeholder reports it is
            // not set.
            get { return this.AbonentPlaceHolder != null && this.AbonentPlaceHolder.IsSetted; }
        }

        public bool HasOutSignal
        {
            get { return _hasOutSignal; }
            set
            {
                SetProperty(ref _hasOutSignal, value);
                AbonentVM.HasSignal = _hasInSignal || _hasOutSignal;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        public bool CanBeConnected
        {
            get { return _canBeConnected; }
            set { SetProperty(ref _canBeConnected, value); }
        }

        public OperatorMonitoringItemVM AbonentVM
        {
            get { return _abonentVM; }
            set { SetProperty(ref _abonentVM, value); }
        }

        /// <summary>
        /// setCommunicationData overwrites this value on every connection refresh, so a value set
        /// here lasts only until the next connection event.
        /// </summary>
        public void UpdateCanBeConnected(bool canBeConnected)
        {
            this.CanBeConnected = canBeConnected;
        }

        public ICommand ToggleSelectionCommand { set; get; }
        public ICommand HoverCommand { set; get; }
        public ICommand ClearHoverCommand { set; get; }
        public ICommand EditAliasCommand { set; get; }
        public ICommand EditCommentCommand { set; get; }
        public ICommand PropertyCommand { set; get; }

        /// <summary>
        /// Replaced each time EditAliasCommand or EditCommentCommand runs, so the dialog's save
        /// action always matches the most recently opened editor; the EditAbonentWindow receives
        /// this view model.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand FinishEditCommand { get; set; }

        public IAsyncCommand ChangeModeCommand { get; set; }

        private DelegateCommand _abonentInOutLevelConfig;

        /// <summary>
        /// Returns null while the placeholder is not set, which leaves the levels menu item without
        /// a command.
        /// </summary>
        public DelegateCommand AbonentInOutLevelConfigCommand
        {
            get
            {
                if (!this.AbonentPlaceHolder.IsSetted)
                    return null;

                // Created once and cached; the lambda reads AbonentPlaceHolder.Abonent when it
                // runs, so after Replace it still opens the dialog for the current abonent.
                return _abonentInOutLevelConfig ?? (_abonentInOutLevelConfig = new DelegateCommand(_ =>
                {
                    var vm = new MonitoringAbonentInOutLevelConfigVM(this.AbonentPlaceHolder.Abonent, _mediatr);
                   new AbonentInOutLevelConfig(vm).ShowDialog();
                }));
            }
        }

        public event OnHoverChangedDelegate OnHoverChanged;
        public event OnSelectedDelegate OnSelectedChanged;
        public event OnConnectedChangeDelegate OnConnectedChange;
        public event OnEditFinishedDelegate OnEditFinished;
        public event OnGroupChangedDelegate OnGroupChanged;
        public ICommand AddToMonitoringCommand { set; get; }
        public event OnAddAbonentToMonitoringDelegate OnAddAbonentToMonitoring;

        public delegate void OnHoverChangedDelegate(MatrixItemVM sender, bool isHovered);

        public delegate void OnSelectedDelegate(MatrixItemVM sender);

        public delegate void OnConnectedChangeDelegate();

        public delegate void OnEditFinishedDelegate();

        public delegate void OnGroupChangedDelegate(Group group);

        public delegate void OnAddAbonentToMonitoringDelegate(AbonentPlaceHolder abonentPlaceHolder);

        /// <summary>
        /// Builds every command; the placeholder constructor chains here first, so the commands
        /// exist before any abonent data is applied.
        /// </summary>
        public MatrixItemVM()
        {
            // Does not change Selected itself; it only raises OnSelectedChanged, leaving the
            // listener to decide and set the new selection state.
            this.ToggleSelectionCommand = new DelegateCommand(_ => { OnSelectedChanged?.Invoke(this); });

            this.HoverCommand = new DelegateCommand(_ =>
            {
                this.MouseOvered = true;
                OnHoverChanged?.Invoke(this, true);
            });

            this.ClearHoverCommand = new DelegateCommand(_ =>
            {
                this.MouseOvered = false;
                OnHoverChanged?.Invoke(this, false);
            });

            this.EditAliasCommand = new DelegateCommand(_ =>
            {
                // SaveCommand must be assigned before ShowDialog, because the dialog's save calls
                // it; ChangeAlias starts running as soon as save executes, and its task is passed
                // to the waiting screen.
                SaveCommand = new DelegateCommand(alias => { ShowWaitingScreen("Сохранение нового псевдонима", ChangeAlias(alias)); });
                var aliasWindow = new EditAbonentWindow("Псевдоним", Alias, this);
                aliasWindow.ShowDialog();
            });

            this.EditCommentCommand = new DelegateCommand(_ =>
            {
                // Same pattern as the alias editor, but the dialog is seeded with the abonent's
                // comment and save sends a comment change.
                SaveCommand = new DelegateCommand(comment => { ShowWaitingScreen("Сохранение нового комментария", ChangeComment(comment)); });
                var commentWindow = new EditAbonentWindow("Кoмментарий", this.AbonentPlaceHolder.Abonent.Comment, this);
                commentWindow.ShowDialog();
            });

            // Only raises OnEditFinished; nothing is sent, and the abonent is unchanged.
            this.CancelCommand = new DelegateCommand(_ => { OnEditFinished?.Invoke(); });

            // The command parameter must be a boxed AbonentMode, which the mode sub-items of the
            // context menu supply. Mode is not set here; within this class it changes only in the
            // constructor and updateAbonentData, so the cell shows the new mode only after the
            // abonent's Changed event arrives.
            this.ChangeModeCommand = new AsyncCommand(async mode =>
            {
                var command = new SetAbonentModeCommand { Id = this.AbonentPlaceHolder.Abonent.Id, Mode = (AbonentMode)mode };
                try
                {
                    // The wait cursor is set before the await and cleared in finally, so it is
                    // reset on success and on every caught failure.
                    Mouse.OverrideCursor = Cursors.Wait;
                    await this._mediatr.Send(command);
                }
                catch (ValidationException ex)
                {
                    // Validation and business-rule failures show their own message; any other
                    // exception shows the generic text.
                    MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (BusinessLogicException ex)
                {
                    MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Exception)
                {
                    MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            });

            this.PropertyCommand = new DelegateCommand(_ =>
            {
                new AbonentConnectPropertyWindow(this._mediatr, this.AbonentPlaceHolder).ShowDialog();
            });


            this.AddToMonitoringCommand = new DelegateCommand(_ =>
            {
                OnAddAbonentToMonitoring?.Invoke(this.AbonentPlaceHolder);
            });

            // Created at the end so that every later HasInSignal or HasOutSignal assignment finds
            // a non-null companion.
            this.AbonentVM = new OperatorMonitoringItemVM(this._mediatr, null);
        }


        /// <summary>
        /// this() runs before this body, so commands and AbonentVM already exist when the fields
        /// below are assigned and the property setters fire.
        /// </summary>
        public MatrixItemVM(IMediator mediatr, AbonentPlaceHolder abonentPlaceHolder) : this()
        {
            this._mediatr = mediatr;
            this.AbonentPlaceHolder = abonentPlaceHolder;

            if (abonentPlaceHolder.Abonent != null)
            {
                // Falls back to the Id when Title is null or empty; e.g. Title "" and Id "A12"
                // give Name "A12".
                this.Name = !string.IsNullOrEmpty(abonentPlaceHolder.Abonent.Title) ? abonentPlaceHolder.Abonent.Title : abonentPlaceHolder.Abonent.Id;
                this.GroupName = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Name : "";
                // A cell without a group gets an empty group name and a white brush; otherwise the
                // group's colour is converted with ToHexColor().ToBrush().
                this.GroupColor = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() : Brushes.White;
                Alias = abonentPlaceHolder.Abonent.Alias;
                Mode = abonentPlaceHolder.Abonent.Mode;
                // Available only when all three hold: the abonent is available, its device is
                // enabled and the device state is Available. The same test is repeated in
                // updateAvailableData and updateAbonentData.
                IsAvailable = abonentPlaceHolder.Abonent.Available && abonentPlaceHolder.Abonent.Device.Enabled && abonentPlaceHolder.Abonent.Device.State == DeviceState.Available;

                // These three subscriptions are the ones UnbindEvents removes; the group and
                // signal handlers are tracked separately through _currentGroup and _currentSignal.
                abonentPlaceHolder.Abonent.Device.Changed.Event += updateAvailableData;
                abonentPlaceHolder.Abonent.Changed.Event += updateAbonentData;
                abonentPlaceHolder.Abonent.ConnectionChanged.Event += updateCommunicationData;
                if (abonentPlaceHolder.Abonent.Group != null)
                {
                    this._currentGroup = abonentPlaceHolder.Abonent.Group;
                    this._currentGroup.Changed.Event += updateGroupData;
                }

                // Connection flags are applied before the signal block; setCommunicationData also
                // pushes data to AbonentVM.
                setCommunicationData(abonentPlaceHolder.Abonent);

                if (this.AbonentPlaceHolder.Abonent.Signal != null)
                {
                    this._currentSignal = this.AbonentPlaceHolder.Abonent.Signal;
                    // Initial flags are copied before subscribing, so the cell starts with the
                    // current signal state and then follows later changes.
                    this.HasInSignal = this._currentSignal.HasIn;
                    this.HasOutSignal = this._currentSignal.HasOut;
                    this._currentSignal.Event.Event += updateSignalData;
                }
            }
            else
            {
                // An empty placeholder gets blank text and white colour and attaches no handlers,
                // so UnbindEvents has nothing to remove for it.
                this.Name = "";
                this.GroupName = "";
                this.Alias = "";
                this.GroupColor = Brushes.White;
            }
        }

        /// <summary>
        /// Detaches every handler attached by the constructor, Replace or updateAbonentData; it
        /// does nothing when there is no abonent.
        /// </summary>
        public override void UnbindEvents()
        {
            if ((this.AbonentPlaceHolder != null) && (this.AbonentPlaceHolder.Abonent != null))
            {
                this.AbonentPlaceHolder.Abonent.Changed.Event -= updateAbonentData;
                this.AbonentPlaceHolder.Abonent.Device.Changed.Event -= updateAvailableData;
                this.AbonentPlaceHolder.Abonent.ConnectionChanged.Event -= updateCommunicationData;

                if (this._currentGroup != null)
                {
                    this._currentGroup.Changed.Event -= updateGroupData;
                }

                if (this._currentSignal != null)
                {
                    this._currentSignal.Event.Event -= updateSignalData;
                }
            }
        }

        /// <summary>
        /// Copies the connection state of the abonent into display flags. CanBeConnected is false
        /// while the abonent is connected and otherwise mirrors Selected.
        /// </summary>
        private void setCommunicationData(Abonent sender)
        {
            this.HasConnected = sender.HasConnection;
            if (sender.HasConnection)
            {
                var c = sender.Communication;
                this.CommunicationType = c.CommunicationType;
                // Only the master of a Multiplication is marked main, while every member of a
                // Multiplication, master or not, gets IsParticipantMasterConference.
                this.IsMain = c.CommunicationType == Domain.Models.CommunicationType.Multiplication && c.MasterAbonent == sender;
                this.IsBlocked = c.IsBlocked;
                this.IsParticipantMasterConference = c.CommunicationType == Domain.Models.CommunicationType.Multiplication;
                this.IsParticipantConference = c.CommunicationType == Domain.Models.CommunicationType.Conference;
                this.CanBeConnected = false;
            }
            else
            {
                this.CommunicationType = null;
                this.IsMain = false;
                this.IsBlocked = false;
                this.IsParticipantMasterConference = false;
                this.IsParticipantConference = false;
                this.CanBeConnected = Selected;
            }

            // Runs in both branches, so the companion item is refreshed whether the abonent is
            // connected or not.
            this.AbonentVM.UpdateDataProperties(sender);
        }

        private void updateCommunicationData(Abonent sender, EventArgs args)
        {
            setCommunicationData(sender);

            // Raised after the flags are updated, so listeners that read this cell see the new
            // connection state.
            OnConnectedChange?.Invoke();
        }

        private void updateAvailableData(Device sender, EventArgs args)
        {
            IsAvailable = AbonentPlaceHolder.Abonent.Available && AbonentPlaceHolder.Abonent.Device.Enabled && AbonentPlaceHolder.Abonent.Device.State == DeviceState.Available;
        }

        /// <summary>
        /// Detaches the group and signal handlers from the remembered instances first, then
        /// refreshes the display, then re-attaches to whatever group and signal the abonent now
        /// has. Detaching first keeps the same handler from being attached twice when the instances
        /// are unchanged.
        /// </summary>
        private void updateAbonentData(Abonent sender, EventArgs args)
        {
            if (this.AbonentPlaceHolder.Abonent != null)
            {
                if (this._currentGroup != null)
                {
                    this._currentGroup.Changed.Event -= updateGroupData;
                }

                if (this._currentSignal != null)
                {
                    this._currentSignal.Event.Event -= updateSignalData;
                }
            }


            var alias = !string.IsNullOrEmpty(sender.Title) ? sender.Title : sender.Id;
            // Each display property is compared before assignment, so only values that really
            // differ are written.
            if (this.Name != alias)
            {
                this.Name = alias;
            }

            if (this.Alias != sender.Alias)
            {
                this.Alias = sender.Alias;
            }

            if (this.Mode != sender.Mode)
            {
                this.Mode = sender.Mode;
            }

            var isAvailable = AbonentPlaceHolder.Abonent.Available && AbonentPlaceHolder.Abonent.Device.Enabled && AbonentPlaceHolder.Abonent.Device.State == DeviceState.Available;
            if (this.IsAvailable != isAvailable)
            {
                this.IsAvailable = isAvailable;
            }

            if (sender.Group == null)
            {
                if (!string.IsNullOrEmpty(this.GroupName))
                {
                    this.GroupName = "";
                }

                // This check compares against the shared Brushes.White instance.
                if (this.GroupColor != Brushes.White)
                {
                    this.GroupColor = Brushes.White;
                }
            }
            else
            {
                if (this.GroupName != sender.Group.Name)
                {
                    this.GroupName = sender.Group.Name;
                }

                var groupColor = sender.Group.Color.ToHexColor().ToBrush();
                if (this.GroupColor != groupColor)
                {
                    this.GroupColor = groupColor;
                }
            }

            if (sender.Signal != null)
            {
                this.HasInSignal = sender.Signal.HasIn;
                this.HasOutSignal = sender.Signal.HasOut;
            }
            else
            {
                this.HasInSignal = false;
                this.HasOutSignal = false;
            }

            // The comparison runs before _currentGroup is reassigned, so it detects a group swap
            // or removal; e.g. group A to no group sets the flag, and OnGroupChanged is raised
            // with null.
            var hasGroupChanged = false;
            if (this.AbonentPlaceHolder.Abonent != null)
            {
                if (this._currentGroup != AbonentPlaceHolder.Abonent.Group)
                {
                    hasGroupChanged = true;
                }

                if (this.AbonentPlaceHolder.Abonent.Group != null)
                {
                    this._currentGroup = AbonentPlaceHolder.Abonent.Group;
                    _currentGroup.Changed.Event += updateGroupData;
                }
                else
                {
                    this._currentGroup = null;
                }

                // When the abonent no longer has a signal, _currentSignal keeps the old instance,
                // which the earlier detach has already released.
                if (this.AbonentPlaceHolder.Abonent.Signal != null)
                {
                    this._currentSignal = this.AbonentPlaceHolder.Abonent.Signal;
                    this._currentSignal.Event.Event += updateSignalData;
                }

                this.AbonentVM.UpdateDataProperties(AbonentPlaceHolder.Abonent);
            }
            else
            {
                // Without an abonent, a change is reported only if a group had been tracked, and
                // both remembered instances are cleared.
                hasGroupChanged = this._currentGroup != null;
                this._currentGroup = null;
                _currentSignal = null;
            }


            if (hasGroupChanged)
            {
                this.OnGroupChanged?.Invoke(this._currentGroup);
            }
        }

        /// <summary>
        /// Refreshes only the group's name and colour; moving the abonent to a different group
        /// arrives through updateAbonentData instead.
        /// </summary>
        private void updateGroupData(Group sender, EventArgs args)
        {
            if (this.GroupName != sender.Name)
            {
                this.GroupName = sender.Name;
            }

            var groupColor = sender.Color.ToHexColor().ToBrush();
            if (this.GroupColor != groupColor)
            {
                this.GroupColor = groupColor;
            }
        }


        /// <summary>
        /// Each setter also recomputes AbonentVM.HasSignal, so the companion follows every signal
        /// event.
        /// </summary>
        private void updateSignalData(Signal sender, EventArgs args)
        {
            HasInSignal = sender.HasIn;
            HasOutSignal = sender.HasOut;
        }

        /// <summary>
        /// Sends the alias change and then, if the cell is not selected, asks listeners to select
        /// it through ToggleSelectionCommand. It then raises OnEditFinished. If Send throws, the
        /// selection and finish steps are skipped and the returned task faults.
        /// </summary>
        async Task ChangeAlias(object alias)
        {
            var command = new ChangeAbonentAliasCommand { Id = this.AbonentPlaceHolder.Abonent.Id, Alias = (string)alias };
            await this._mediatr.Send(command);
            if (!this.Selected)
            {
                ToggleSelectionCommand.Execute(null);
            }

            OnEditFinished?.Invoke();
        }

        /// <summary>
        /// Mirrors ChangeAlias for the comment: send, select if needed, then finish editing.
        /// </summary>
        async Task ChangeComment(object comment)
        {
            var command = new ChangeAbonentCommentCommand { Id = this.AbonentPlaceHolder.Abonent.Id, Comment = (string)comment };
            await this._mediatr.Send(command);
            if (!this.Selected)
            {
                ToggleSelectionCommand.Execute(null);
            }

            OnEditFinished?.Invoke();
        }

        /// <summary>
        /// The work task is already running when this is called; the catch covers only exceptions
        /// that escape ShowDialog, and finally always restores the cursor.
        /// </summary>
        void ShowWaitingScreen(string message, Task work)
        {
            var window = new WaitingWindow(message, work);
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                window.ShowDialog();
            }
            catch (Exception)
            {
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region staff

        /// <summary>
        /// These backing fields are public; assigning them directly skips the SetProperty
        /// notification that the properties raise.
        /// </summary>
        public bool _isMain;

        public bool IsMain
        {
            get { return _isMain; }
            set { SetProperty(ref _isMain, value); }
        }


        public bool _isParticipantConference;

        public bool IsParticipantConference
        {
            get { return _isParticipantConference; }
            set { SetProperty(ref _isParticipantConference, value); }
        }


        public bool _isParticipantMasterConference;

        public bool IsParticipantMasterConference
        {
            get { return _isParticipantMasterConference; }
            set { SetProperty(ref _isParticipantMasterConference, value); }
        }

        public bool _hasConnected;

        public bool HasConnected
        {
            get { return _hasConnected; }
            set { SetProperty(ref _hasConnected, value); }
        }

        private CommunicationType? _communicationType;

        public CommunicationType? CommunicationType
        {
            get { return _communicationType; }
            set { SetProperty(ref _communicationType, value); }
        }


        public bool _isBlocked;

        public bool IsBlocked
        {
            get { return _isBlocked; }
            set { SetProperty(ref _isBlocked, value); }
        }

        private bool _isNotFound;

        public bool IsNotFound
        {
            get { return _isNotFound; }
            set { SetProperty(ref _isNotFound, value); }
        }

        /// <summary>
        /// Reads the placeholder without a null check, so it requires AbonentPlaceHolder to be
        /// assigned.
        /// </summary>
        public bool HasAbonent
        {
            get { return this.AbonentPlaceHolder.Abonent != null; }
        }

        /// <summary>
        /// A new menu is built on every read; raising PropertyChanged for ContextMenu makes
        /// bindings fetch a fresh one that reflects the current mode and abonent.
        /// </summary>
        public MatrixItemContextMenuVM ContextMenu
        {
            get { return ConfigureContextMenu(); }
        }

        /// <summary>
        /// Returns an empty menu when the cell has no abonent. Otherwise it adds properties, alias,
        /// comment and levels, then a mode submenu whose entry equal to the current Mode is
        /// disabled. For example, Mode = BridgeHear disables the second entry, and a null Mode
        /// leaves all four enabled. The monitoring entry is added only when CanControlBoardEdit is
        /// true.
        /// </summary>
        private MatrixItemContextMenuVM ConfigureContextMenu()
        {
            var contextMenu = new MatrixItemContextMenuVM();
            if (this.HasAbonent)
            {

                contextMenu.Items.Add(new MatrixItemContextMenuItemVM { Caption = "Свойства...", Command = this.PropertyCommand });
                contextMenu.Items.Add(new MatrixItemContextMenuItemVM { Caption = "Изменить псевдоним...", Command = this.EditAliasCommand });
                contextMenu.Items.Add(new MatrixItemContextMenuItemVM { Caption = "Изменить комментарий...", Command = this.EditCommentCommand });
                // Its command is null while the placeholder is not set, as
                // AbonentInOutLevelConfigCommand returns.
                contextMenu.Items.Add(new MatrixItemContextMenuItemVM { Caption = "Уровни...", Command = this.AbonentInOutLevelConfigCommand });

                var modeChange = new MatrixItemContextMenuItemVM { Caption = "Изменить режим" };
                modeChange.SubItems.Add(new MatrixItemContextMenuItemVM { Caption = "Говорю", Command = this.ChangeModeCommand, CommandParameter = AbonentMode.BridgeSpeak, IsEnabled = Mode != AbonentMode.BridgeSpeak });
                modeChange.SubItems.Add(new MatrixItemContextMenuItemVM { Caption = "Слушаю", Command = this.ChangeModeCommand, CommandParameter = AbonentMode.BridgeHear, IsEnabled = Mode != AbonentMode.BridgeHear });
                modeChange.SubItems.Add(new MatrixItemContextMenuItemVM { Caption = "Диалог", Command = this.ChangeModeCommand, CommandParameter = AbonentMode.BridgeDialog, IsEnabled = Mode != AbonentMode.BridgeDialog });
                modeChange.SubItems.Add(new MatrixItemContextMenuItemVM { Caption = "Заглушить", Command = this.ChangeModeCommand, CommandParameter = AbonentMode.BridgeMute, IsEnabled = Mode != AbonentMode.BridgeMute });
                contextMenu.Items.Add(modeChange);

                if (CanControlBoardEdit)
                {
                    contextMenu.Items.Add(new MatrixItemContextMenuItemVM { Caption = "Взять абонента на контроль", Command = this.AddToMonitoringCommand });

                }
            }

            return contextMenu;
        }

        #endregion staff

        /// <summary>
        /// UnbindEvents must run before base.Replace, because it detaches through
        /// AbonentPlaceHolder and would otherwise look at the new abonent instead of the old one.
        /// </summary>
        public override void Replace(AbonentPlaceHolder abonentPlaceHolder)
        {
            UnbindEvents();
            base.Replace(abonentPlaceHolder);
            this.IsNotFound = false;

            if (abonentPlaceHolder.IsSetted)
            {
                setCommunicationData(abonentPlaceHolder.Abonent);

                var signal = abonentPlaceHolder.Abonent.Signal;
                // A missing signal counts as neither incoming nor outgoing.
                this.HasInSignal = signal != null && signal.HasIn;
                this.HasOutSignal = signal != null && signal.HasOut;

                abonentPlaceHolder.Abonent.Device.Changed.Event += updateAvailableData;
                abonentPlaceHolder.Abonent.Changed.Event += updateAbonentData;
                abonentPlaceHolder.Abonent.ConnectionChanged.Event += updateCommunicationData;
            }

            // Notified so bindings rebuild the menu and re-read HasAbonent for the new
            // placeholder.
            this.OnPropertyChanged("ContextMenu");
            this.OnPropertyChanged("HasAbonent");

            // Group and signal handlers are attached after the notifications and are recorded so
            // the next UnbindEvents or updateAbonentData can detach them.
            if ((this.AbonentPlaceHolder != null) && this.AbonentPlaceHolder.IsSetted && this.AbonentPlaceHolder.Abonent.Group != null)
            {
                this._currentGroup = this.AbonentPlaceHolder.Abonent.Group;
                _currentGroup.Changed.Event += updateGroupData;
            }

            if ((this.AbonentPlaceHolder != null) && this.AbonentPlaceHolder.IsSetted && this.AbonentPlaceHolder.Abonent.Signal != null)
            {
                this._currentSignal = this.AbonentPlaceHolder.Abonent.Signal;
                this._currentSignal.Event.Event += updateSignalData;
            }
        }

        /// <summary>
        /// Returns an empty string when the placeholder is not set. For an abonent without a
        /// connection it returns a fixed no-connections phrase. Otherwise it lists every other
        /// participant, each quoted, prefixed by its non-empty group name and using Title or else
        /// Id. For example, group "G1" with Title "" and Id "7" gives "G1: 7" in quotes. The names
        /// are joined with ", " under a prefix chosen by the communication type.
        /// </summary>
        public string GetConnectionText()
        {
            if (!this.AbonentPlaceHolder.IsSetted)
                return "";

            if (!AbonentPlaceHolder.Abonent.HasConnection)
            {
                return "не имеет соединений";
            }
            else
            {
                var otherAbonents = AbonentPlaceHolder.Abonent.Communication.Abonents;
                var abonents = new System.Collections.Generic.List<string>();
                foreach (var abonent in otherAbonents)
                {
                    // The abonent itself is left out of the list.
                    if (abonent != AbonentPlaceHolder.Abonent)
                    {
                        var abonentName = "";
                        if (abonent.Group != null && !string.IsNullOrEmpty(abonent.Group.Name))
                        {
                            abonentName += abonent.Group.Name + ": ";
                        }

                        abonentName += !string.IsNullOrEmpty(abonent.Title) ? abonent.Title : abonent.Id;
                        abonents.Add("\"" + abonentName + "\"");
                    }
                }

                var connectedAbonents = string.Join(", ", abonents.ToArray());

                var connectionType = "";
                switch (AbonentPlaceHolder.Abonent.Communication.CommunicationType)
                {
                    case Domain.Models.CommunicationType.Multiplication:
                        connectionType = "ГРУППА: РАЗМНОЖЕНИЕ: " + connectedAbonents + ".";
                        break;
                    case Domain.Models.CommunicationType.Conference:
                        connectionType = "ГРУППА: КОНФЕРЕНЦИЯ: " + connectedAbonents + ".";
                        break;
                    // Any other communication type uses the short prefix, and unlike the two group
                    // cases it gets no trailing period.
                    default:
                        connectionType = "c " + connectedAbonents;
                        break;
                }

                return connectionType;
            }
        }
    }
}
