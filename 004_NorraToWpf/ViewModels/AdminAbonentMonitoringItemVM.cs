/*
 * A view model for one cell of the admin monitoring grid that shows one Abonent and sends operator
 * commands for it. SetDomainObject unsubscribes from the previous abonent, copies the new
 * abonent's fields into bindable properties, and subscribes to its Changed and Signal events so
 * that later changes refresh the cell. The toggle commands send MediatR requests built from the
 * inverted current flag and never set the flags themselves; the flags change only through
 * UpdateDataProperties or Signal_Event. Every toggle runs inside ExecuteCommand, which shows a
 * wait cursor and turns failures into message boxes. Command availability depends on the flags, so
 * each refresh raises CanExecuteChanged on the toggle commands.
 */
using System;
using FluentValidation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.Windows;

namespace NorraTo.Wpf.ViewModels
{
    public class AdminAbonentMonitoringItemVM : MonitoringItemBaseVM<Abonent>
    {
        private string _alias;
        private string _title;
        private OperatorToAbonentMode? _mode;
        private double? _signalIn;
        private double? _signalOut;
        private bool _hasSignal;
        private bool _hasTone;
        private bool _hasTone2;
        private bool _hasToneServer;
        private bool _hasTone2Server;
        private bool _hasLoop;
        private bool _hasLoopBack;
        private string _tooltipValue;
        private DelegateCommand _abonentInOutLevelConfig;
        private DelegateCommand _setListenCommand;
        private DelegateCommand _setDialogCommand;
        private DelegateCommand _setToneCommand;
        private DelegateCommand _setLoopCommand;
        private DelegateCommand _setLoopBackCommand;
        private readonly ILogger _logger;

        public string Alias
        {
            get => _alias;
            set => SetProperty(ref _alias, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public OperatorToAbonentMode? Mode
        {
            get => _mode;
            set
            {
                // IsListen and IsDialog are derived from Mode, so their change notifications are
                // raised here; bindings to them would otherwise stay stale.
                SetProperty(ref _mode, value);
                OnPropertyChanged(nameof(IsListen));
                OnPropertyChanged(nameof(IsDialog));
            }
        }

        public double? SignalIn
        {
            get => _signalIn;
            set => SetProperty(ref _signalIn, value);
        }

        public double? SignalOut
        {
            get => _signalOut;
            set => SetProperty(ref _signalOut, value);
        }

        public bool HasSignal
        {
            get => _hasSignal;
            set => SetProperty(ref _hasSignal, value);
        }

        public bool HasTone
        {
            get => _hasTone;
            set => SetProperty(ref _hasTone, value);
        }

        public bool HasTone2
        {
            get => _hasTone2;
            set => SetProperty(ref _hasTone2, value);
        }

        public bool HasToneServer
        {
            get => _hasToneServer;
            set => SetProperty(ref _hasToneServer, value);
        }

        public bool HasTone2Server
        {
            get => _hasTone2Server;
            set => SetProperty(ref _hasTone2Server, value);
        }

        public bool HasLoop
        {
            get => _hasLoop;
            set => SetProperty(ref _hasLoop, value);
        }

        public bool HasLoopBack
        {
            get => _hasLoopBack;
            set => SetProperty(ref _hasLoopBack, value);
        }

        public string ToolTipValue
        {
            get => _tooltipValue;
            set => SetProperty(ref _tooltipValue, value);
        }

        /// <summary>
        /// False when Mode is null, which is the case for an empty cell.
        /// </summary>
        public bool IsListen => Mode == OperatorToAbonentMode.Listen;

        public bool IsDialog => Mode == OperatorToAbonentMode.Dialog;

        /// <summary>
        /// The wait cursor is reset in finally, so it clears even when the action throws.
        /// Validation and business-logic exceptions show their own message. Any other exception is
        /// logged and replaced by a generic message, so no exception escapes to the command.
        /// </summary>
        private async Task ExecuteCommand(Func<Task> action)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await action.Invoke();
            }
            catch (ValidationException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (BusinessLogicException ex)
            {
                MessageBox.Show(ex.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error at ExecuteCommand command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public DelegateCommand AbonentInOutLevelConfigCommand
        {
            get
            {
                // Created lazily once. The parameter is cast to this type, and its DomainObject is
                // handed to a modal configuration window. No can-execute predicate is passed.
                return _abonentInOutLevelConfig ?? (_abonentInOutLevelConfig = new DelegateCommand(obj =>
                {
                    new AbonentInOutLevelConfig(new MonitoringAbonentInOutLevelConfigVM(((AdminAbonentMonitoringItemVM)obj).DomainObject, Mediatr)).ShowDialog();
                }));
            }
        }

        public DelegateCommand SetListenCommand
        {
            get
            {
                return _setListenCommand ?? (_setListenCommand = new DelegateCommand(async obj =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var vm = (AdminAbonentMonitoringItemVM)obj;
                        // Pressing Listen while already listening sends Off; from Off or Dialog it
                        // sends Listen, so Dialog switches straight to Listen without an Off step.
                        var mode = vm.Mode == OperatorToAbonentMode.Listen ? OperatorToAbonentMode.Off : OperatorToAbonentMode.Listen;

                        await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = vm.DomainObject.Id, Mode = mode });
                    });
                }, available));
            }
        }
        public DelegateCommand SetDialogCommand
        {
            get
            {
                return _setDialogCommand ?? (_setDialogCommand = new DelegateCommand(async obj =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var vm = (AdminAbonentMonitoringItemVM)obj;
                        // Same toggle as Listen: Dialog becomes Off, and any other mode becomes
                        // Dialog.
                        var mode = vm.Mode == OperatorToAbonentMode.Dialog ? OperatorToAbonentMode.Off : OperatorToAbonentMode.Dialog;

                        await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = vm.DomainObject.Id, Mode = mode });
                    });
                }, available));
            }
        }

        public DelegateCommand SetToneCommand
        {
            get
            {
                return _setToneCommand ?? (_setToneCommand = new DelegateCommand(async obj =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var vm = (AdminAbonentMonitoringItemVM)obj;
                        IRequest command;

                        // Tone2 takes priority. With HasTone2 true (whatever HasTone is), it sends
                        // SetTone2 with Enable=false. With only HasTone true, it sends SetTone
                        // with Enable=false. With neither, it sends SetTone with Enable=true, so
                        // this command can never switch Tone2 on.
                        if (vm.HasTone2 || vm.HasTone)
                        {
                            if (vm.HasTone2)
                                command = new SetTone2ForAbonentCommand { AbonentId = vm.DomainObject.Id, Enable = !vm.HasTone2 };
                            else
                                command = new SetToneForAbonentCommand { AbonentId = vm.DomainObject.Id, Enable = !vm.HasTone };
                        }
                        else
                        {
                            command = new SetToneForAbonentCommand { AbonentId = vm.DomainObject.Id, Enable = !vm.HasTone };
                        }

                        await Mediatr.Send(command);
                    });
                }, available));
            }
        }

        public DelegateCommand SetLoopCommand
        {
            get
            {
                return _setLoopCommand ?? (_setLoopCommand = new DelegateCommand(async obj =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var vm = (AdminAbonentMonitoringItemVM)obj;
                        // Requests the opposite of the loop state currently shown in the cell.
                        await Mediatr.Send(new SetLoopForAbonentCommand { AbonentId = vm.DomainObject.Id, Enable = !vm.HasLoop });
                    });
                }, available));
            }
        }

        public DelegateCommand SetLoopBackCommand
        {
            get
            {
                return _setLoopBackCommand ?? (_setLoopBackCommand = new DelegateCommand(async obj =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var vm = (AdminAbonentMonitoringItemVM)obj;
                        await Mediatr.Send(new SetLoopBackForAbonentCommand { AbonentId = vm.DomainObject.Id, Enable = !vm.HasLoopBack });
                    });
                }, arg => 
                    { 
                        var vm = (AdminAbonentMonitoringItemVM)arg; 
                        return vm != null && !vm.IsDialog && !vm.IsListen && !vm.HasLoop && !vm.HasTone; 
                    })); 
            }
        }

        /// <summary>
        /// Remembers the group the abonent was in at the last refresh; AdminMonitoringVM compares
        /// it with the abonent's current group to detect a move.
        /// </summary>
        public string GroupId { get; protected set; }

        protected IMediator Mediatr { get; }

        public AdminAbonentMonitoringItemVM(IMediator mediatr, ILogger logger)
        {
            Mediatr = mediatr;
            _logger = logger;
        }

        /// <summary>
        /// A null abonent clears every property, including the signal and GroupId. A non-null
        /// abonent leaves SignalIn and SignalOut untouched, because Signal_Event sets them.
        /// </summary>
        private void UpdateDataProperties(Abonent abonent)
        {
            if (abonent == null)
            {
                Title = null;
                Mode = null;
                Alias = null;
                HasTone = false;
                HasTone2 = false;
                HasToneServer = false;
                HasTone2Server = false;
                HasLoop = false;
                HasLoopBack = false;
                SignalIn = null;
                SignalOut = null;
                HasSignal = false;
                GroupId = null;
                ToolTipValue = null;
            }
            else
            {
                // An empty or null Title falls back to the abonent's Id.
                Title = string.IsNullOrEmpty(abonent.Title) ? abonent.Id : abonent.Title;
                Mode = abonent?.OperatorMode;
                Alias = abonent.Alias;
                HasTone = abonent.HasTone;
                HasTone2 = abonent.HasTone2;
                HasToneServer = abonent.HasToneServer;
                HasTone2Server = abonent.HasTone2Server;
                HasLoop = abonent.HasLoop;
                HasLoopBack = abonent.HasLoopBack;
                GroupId = abonent.Group?.Id;
                // Reads the Title and Alias properties just assigned above, so this line must stay
                // after them. Example: group "North", title "A1", alias "x" gives three lines
                // "North", "A1", "x"; with no group or alias, those lines are left out.
                ToolTipValue = (abonent.Group != null ? (abonent.Group.Name + Environment.NewLine) : string.Empty)
                                + Title + (string.IsNullOrEmpty(Alias) ? string.Empty : Environment.NewLine + Alias);
            }


            // The can-execute predicates read the flags just refreshed, so the buttons are
            // re-evaluated here.
            SetLoopBackCommand.RaiseCanExecuteChanged();
            SetDialogCommand.RaiseCanExecuteChanged();
            SetListenCommand.RaiseCanExecuteChanged();
            SetLoopCommand.RaiseCanExecuteChanged();
            SetToneCommand.RaiseCanExecuteChanged();
        }

        private void Changed_Event(Abonent sender, EventArgs args)
        {
            UpdateDataProperties(sender);
        }

        private void Signal_Event(Signal sender, EventArgs args)
        {
            SignalIn = sender.In;
            SignalOut = sender.Out;
            // HasSignal is true when either direction has a value.
            HasSignal = SignalOut.HasValue || SignalIn.HasValue;
        }

        public override bool IsEmpty()
        {
            return DomainObject == null;
        }

        public override void SetDomainObject(Abonent domainObject)
        {
            // Remove unsubscribes using the current DomainObject, so it must run before the field
            // is replaced; otherwise the old abonent would keep updating this cell.
            Remove();

            // Runs while DomainObject still holds the old value.
            UpdateDataProperties(domainObject);

            DomainObject = domainObject;

            if (domainObject != null)
            {
                domainObject.Signal.Event.Event += Signal_Event;
                domainObject.Changed.Event += Changed_Event;

                // Pulls the current signal at once so the cell does not wait for the next signal
                // event. For a null abonent, no handlers are attached.
                Signal_Event(DomainObject.Signal, null);
            }
        }

        public override bool IsEqualDomainObject(object obj)
        {
            // Reference equality: a different Abonent instance with the same Id is not equal.
            return DomainObject == obj;
        }

        /// <summary>
        /// Only detaches the handlers. DomainObject stays set, so IsEmpty still returns false
        /// afterwards.
        /// </summary>
        public override void Remove()
        {
            if (DomainObject != null)
            {
                DomainObject.Signal.Event.Event -= Signal_Event;
                DomainObject.Changed.Event -= Changed_Event;
            }
        }

        /// <summary>
        /// A null parameter gives null == false, which is false, so the command is disabled. It is
        /// enabled only for a present item whose HasLoopBack is false.
        /// </summary>
        private Predicate<object> available = (obj) => ((AdminAbonentMonitoringItemVM)obj)?.HasLoopBack == false;
    }
}
