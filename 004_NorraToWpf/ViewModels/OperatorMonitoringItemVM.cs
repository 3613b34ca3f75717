/*
 * Shows one control-panel cell bound to an Abonent through SetDomainObject. The cell listens to
 * the subscriber's Changed and Signal events and copies its state into bindable properties. Five
 * commands send toggle requests through MediatR, each wrapped by ExecuteCommand, which shows a
 * wait cursor and turns failures into message boxes. The commands never set the cell's properties
 * themselves; those change only when UpdateDataProperties runs, for example from the Changed
 * event. Remove detaches the handlers, and SetDomainObject calls it first, so rebinding a cell
 * does not leave the old subscriber attached.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Ячейка панели контроля оператора: абонент, режим работы оператора с ним, тестовые режимы и уровни сигнала.
    /// </summary>
    public class OperatorMonitoringItemVM : MonitoringItemBaseVM<Abonent>
    {
        private string _title;
        private string _alias;
        private OperatorToAbonentMode? _mode;
        private double? _signalIn;
        private double? _signalOut;
        private bool _hasSignal;
        private bool _hasTone;
        private bool _hasLoop;
        private bool _hasLoopBack;
        private Group _connectedAbonentGroup;
        private DelegateCommand _setListenCommand;
        private DelegateCommand _setDialogCommand;
        private DelegateCommand _setToneCommand;
        private DelegateCommand _setLoopCommand;
        private DelegateCommand _setLoopBackCommand;
        private readonly ILogger _logger;

        protected IMediator Mediatr { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Alias
        {
            get => _alias;
            set => SetProperty(ref _alias, value);
        }

        public OperatorToAbonentMode? Mode
        {
            get => _mode;
            set
            {
                // The derived properties are announced on every assignment, even when the value
                // does not change.
                SetProperty(ref _mode, value);
                OnPropertyChanged(nameof(IsListen));
                OnPropertyChanged(nameof(IsDialog));
                OnPropertyChanged(nameof(CanActivateMicrophone));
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

        /// <summary>
        /// Группа абонента: соседние ячейки одной группы объединяются на панели
        /// </summary>
        public Group ConnectedAbonentGroup
        {
            get => _connectedAbonentGroup;
            set => SetProperty(ref _connectedAbonentGroup, value);
        }

        public bool IsListen => Mode == OperatorToAbonentMode.Listen;

        public bool IsDialog => Mode == OperatorToAbonentMode.Dialog;

        /// <summary>
        /// Микрофон (push-to-talk) включается только для абонента, которого оператор слушает
        /// </summary>
        public bool CanActivateMicrophone => DomainObject != null && Mode == OperatorToAbonentMode.Listen;

        public OperatorMonitoringItemVM(IMediator mediatr, ILogger logger)
        {
            Mediatr = mediatr;
            _logger = logger;
        }

        /// <summary>
        /// Catches every exception, so a failed request never reaches the command. Only unexpected
        /// errors are logged, and the logger may be null. The cursor is restored on every path.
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
                _logger?.LogError(ex, "Error at ExecuteCommand command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public DelegateCommand SetListenCommand
        {
            get
            {
                // Created once and cached, so RaiseCanExecuteChanged in UpdateDataProperties
                // reaches the same instance the view is bound to.
                return _setListenCommand ?? (_setListenCommand = new DelegateCommand(async _ =>
                {
                    await ExecuteCommand(async () =>
                    {
                        // Listen goes to Off; any other mode, including Dialog, Off or null, goes
                        // to Listen.
                        var mode = Mode == OperatorToAbonentMode.Listen ? OperatorToAbonentMode.Off : OperatorToAbonentMode.Listen;
                        await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = DomainObject.Id, Mode = mode });
                    });
                }, _ => DomainObject != null));
            }
        }

        public DelegateCommand SetDialogCommand
        {
            get
            {
                return _setDialogCommand ?? (_setDialogCommand = new DelegateCommand(async _ =>
                {
                    await ExecuteCommand(async () =>
                    {
                        var mode = Mode == OperatorToAbonentMode.Dialog ? OperatorToAbonentMode.Off : OperatorToAbonentMode.Dialog;
                        await Mediatr.Send(new ChangeOperatorModeCommand { AbonentId = DomainObject.Id, Mode = mode });
                    });
                }, _ => DomainObject != null));
            }
        }

        public DelegateCommand SetToneCommand
        {
            get
            {
                return _setToneCommand ?? (_setToneCommand = new DelegateCommand(async _ =>
                {
                    await ExecuteCommand(async () =>
                    {
                        IRequest command;
                        // HasTone is true for either tone. If the second tone is on, the command
                        // only turns it off; otherwise the first tone is toggled against HasTone.
                        if (DomainObject.HasTone2)
                            command = new SetTone2ForAbonentCommand { AbonentId = DomainObject.Id, Enable = false };
                        else
                            command = new SetToneForAbonentCommand { AbonentId = DomainObject.Id, Enable = !HasTone };

                        await Mediatr.Send(command);
                    });
                }, _ => DomainObject != null && !HasLoopBack));
            }
        }

        public DelegateCommand SetLoopCommand
        {
            get
            {
                return _setLoopCommand ?? (_setLoopCommand = new DelegateCommand(async _ =>
                {
                    await ExecuteCommand(async () =>
                    {
                        await Mediatr.Send(new SetLoopForAbonentCommand { AbonentId = DomainObject.Id, Enable = !HasLoop });
                    });
                }, _ => DomainObject != null && !HasLoopBack));
            }
        }

        public DelegateCommand SetLoopBackCommand
        {
            get
            {
                return _setLoopBackCommand ?? (_setLoopBackCommand = new DelegateCommand(async _ =>
                {
                    await ExecuteCommand(async () =>
                    {
                        await Mediatr.Send(new SetLoopBackForAbonentCommand { AbonentId = DomainObject.Id, Enable = !HasLoopBack });
                    });
                }, _ => DomainObject != null && !IsDialog && !IsListen && !HasLoop && !HasTone));
            }
        }

        public void UpdateDataProperties(Abonent abonent)
        {
            // Signal levels are not cleared here; SetDomainObject resets them for an empty cell.
            if (abonent == null)
            {
                Title = null;
                Alias = null;
                Mode = null;
                HasTone = false;
                HasLoop = false;
                HasLoopBack = false;
                ConnectedAbonentGroup = null;
            }
            else
            {
                // The subscriber's Id is shown when it has no title.
                Title = string.IsNullOrEmpty(abonent.Title) ? abonent.Id : abonent.Title;
                Alias = abonent.Alias;
                Mode = abonent.OperatorMode;
                HasTone = abonent.HasTone || abonent.HasTone2;
                HasLoop = abonent.HasLoop;
                HasLoopBack = abonent.HasLoopBack;
                ConnectedAbonentGroup = abonent.Group;
            }

            // Every CanExecute above reads the properties just set, so all five commands are
            // refreshed together.
            SetListenCommand.RaiseCanExecuteChanged();
            SetDialogCommand.RaiseCanExecuteChanged();
            SetToneCommand.RaiseCanExecuteChanged();
            SetLoopCommand.RaiseCanExecuteChanged();
            SetLoopBackCommand.RaiseCanExecuteChanged();
        }

        private void Changed_Event(Abonent sender, EventArgs args)
        {
            UpdateDataProperties(sender);
        }

        private void Signal_Event(Signal sender, EventArgs args)
        {
            SignalIn = sender.In;
            SignalOut = sender.Out;
            // A signal in either direction counts as having a signal.
            HasSignal = sender.HasIn || sender.HasOut;
        }

        public override bool IsEmpty()
        {
            return DomainObject == null;
        }

        public override void SetDomainObject(Abonent domainObject)
        {
            // Detaches the previous subscriber's handlers before the new one is stored.
            Remove();

            DomainObject = domainObject;
            UpdateDataProperties(domainObject);

            if (domainObject != null)
            {
                domainObject.Signal.Event.Event += Signal_Event;
                domainObject.Changed.Event += Changed_Event;

                // Reads the current levels at once, with null event args, so the cell does not
                // wait for the first signal event.
                Signal_Event(domainObject.Signal, null);
            }
            else
            {
                SignalIn = null;
                SignalOut = null;
                HasSignal = false;
            }
        }

        public override bool IsEqualDomainObject(object obj)
        {
            // Reference equality: only the same Abonent instance matches.
            return DomainObject == obj;
        }

        /// <summary>
        /// Only detaches the handlers; DomainObject keeps its value.
        /// </summary>
        public override void Remove()
        {
            if (DomainObject != null)
            {
                DomainObject.Signal.Event.Event -= Signal_Event;
                DomainObject.Changed.Event -= Changed_Event;
            }
        }
    }
}
