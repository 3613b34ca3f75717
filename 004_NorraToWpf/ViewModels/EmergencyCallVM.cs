/*
 * Shows the store's intercom abonents as a sorted, selectable list of callers and sends call,
 * hang-up, hang-up-all and tone-toggle requests through MediatR. Each EmergencyCallerVM mirrors
 * one IntercomAbonent and re-reads it when the abonent's Changed event fires, then raises
 * OnChanged; the list view model answers that by re-sorting. When the store's abonent collection
 * changes, every wrapper is unbound and rebuilt. The call and hang-up commands share an
 * _isProcessing flag that disables them while a request is running, and request errors end up as
 * message boxes. Close detaches all store and abonent subscriptions and should run when the view
 * is discarded.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases;
using NorraTo.Application.UseCases.Intercom.Commands;
using NorraTo.Domain.Models;
using NorraTo.Infrastructure;
using NorraTo.Wpf.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static NorraTo.Wpf.ViewModels.EmergencyCallVM;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Bindable wrapper around one IntercomAbonent that copies its id, name, converted type and
    /// converted call state into properties.
    /// </summary>
    public class EmergencyCallerVM : ViewModelBase
    {
        public string _id;
        public string _name;
        public CallerState _state;
        public CallerType _type;

        public IntercomAbonent TechConnectionAbonent { get; set; }

        public string Id
        {
            get => _id;
            set
            {
                SetProperty(ref _id, value);
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public CallerState State
        {
            get => _state;
            set
            {
                SetProperty(ref _state, value);
            }
        }

        public CallerType Type
        {
            get => _type;
            set
            {
                SetProperty(ref _type, value);
            }
        }

        public delegate void OnChangedDelegate();
        public event OnChangedDelegate OnChanged;

        /// <summary>
        /// Refreshes all four properties from the abonent before raising OnChanged, so a listener
        /// that re-sorts sees the new state, type and name together.
        /// </summary>
        private void _updateCaller(IntercomAbonent sender, EventArgs args)
        {
            Id = sender.Id;
            Name = sender.Name;
            Type = CallerTypeConverter.ConvertToCallerType(sender.Type);
            State = CallerStateConverter.ConvertToCallerState(sender.CallState);
            OnChanged?.Invoke();
        }
        /// <summary>
        /// Derived from State on each read: IsCalling is true for OutCall or InCall, and IsTalking
        /// is true only for Dialog.
        /// </summary>
        public bool IsCalling => State == CallerState.OutCall || State == CallerState.InCall;
        public bool IsTalking => State == CallerState.Dialog;

        public EmergencyCallerVM(IntercomAbonent model)
        {
            TechConnectionAbonent = model;
            Id = model.Id;
            Name = model.Name;
            Type = CallerTypeConverter.ConvertToCallerType(TechConnectionAbonent.Type);
            State = CallerStateConverter.ConvertToCallerState(TechConnectionAbonent.CallState);
            // The abonent keeps a reference to this wrapper through this handler until
            // UnBindEvents removes it.
            TechConnectionAbonent.Changed.Event += _updateCaller;
        }

        public void UnBindEvents()
        {
            TechConnectionAbonent.Changed.Event -= _updateCaller;
        }
    }

    public class EmergencyCallVM : ViewModelBase
    {
        private readonly ILogger<EmergencyCallVM> _logger;
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ViewModelFactory _vmFactory;

        private EmergencyCallerVM _callerSelectedItem;
        private bool _isProcessing;

        /// <summary>
        /// The list is replaced wholesale by _sort and _updateCallerList rather than edited in
        /// place, so bindings learn of changes through this setter's notification.
        /// </summary>
        public virtual ObservableCollection<EmergencyCallerVM> Callers
        {
            get { return _callers; }
            set { _callers = value; OnPropertyChanged(nameof(Callers)); }
        }

        protected ObservableCollection<EmergencyCallerVM> _callers = new ObservableCollection<EmergencyCallerVM>();

        public EmergencyCallerVM CallerSelectedItem
        {
            get => _callerSelectedItem;
            set
            {
                SetProperty(ref _callerSelectedItem, value);
            }
        }

        public IAsyncCommand CallCommand { get; set; }
        public IAsyncCommand HangUpCommand { get; set; }
        public IAsyncCommand HangUpAllCommand { get; set; }
        public IAsyncCommand ToneOffCommand { get; set; }
        public ICommand SelectCommand { get; set; }

        /// <summary>
        /// Marks a request as running and asks the call, hang-up and hang-up-all commands to
        /// re-query CanExecute, which is now false for all three. ToneOffCommand is not notified
        /// here.
        /// </summary>
        private void setCanExecuteCommandDisabled()
        {
            _isProcessing = true;
            CallCommand?.RaiseCanExecuteChanged();
            HangUpAllCommand?.RaiseCanExecuteChanged();
            HangUpCommand?.RaiseCanExecuteChanged();
        }

        public EmergencyCallVM(IMediator mediator, DomainStore store, ViewModelFactory vmFactory, ILogger<EmergencyCallVM> logger)
        {

            _mediatr = mediator;
            _store = store;
            _vmFactory = vmFactory;
            _logger = logger;

            // If the store has no abonent collection, the list stays empty and no list-change
            // handler is attached, so no later rebuild happens.
            if (_store.IntercomAbonents != null)
            {
                foreach (IntercomAbonent item in _store.IntercomAbonents)
                {
                    Callers.Add(new EmergencyCallerVM(item));
                }
                _store.IntercomAbonents.Changed.Event += _updateCallerList;
            }

            // The sort builds a new collection but reuses the same wrapper instances, so OnChanged
            // handlers attached after it stay with the displayed callers.
            _sort();
            foreach (EmergencyCallerVM caller in Callers)
            {
                caller.OnChanged += _sort;
            }

            // A null parameter leaves the selection unchanged, but the Can* flags are still
            // re-announced.
            SelectCommand = new DelegateCommand(obj =>
            {
                if (obj != null)
                {
                    EmergencyCallerVM caller = (EmergencyCallerVM)obj;
                    if (CallerSelectedItem != caller)
                    {
                        CallerSelectedItem = caller;
                    }
                }
                _setAvailableOperations();
            });
            CallCommand = new AsyncCommand(async obj =>
            {
                // Without a selection the command returns before touching _isProcessing, so the
                // other commands stay enabled.
                if (CallerSelectedItem == null)
                {
                    MessageBox.Show("Выберите элемент", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                setCanExecuteCommandDisabled();
                await ExecuteCommand(async () =>
                {
                    // The id is read from the selection when the request is built, after the
                    // processing flag is set.
                    var command = new IntercomCallCommand { Id = CallerSelectedItem.Id };
                    await _mediatr.Send(command);
                });
                // ExecuteCommand catches every exception, so the flag is always cleared here.
                // Afterwards CanExecuteChanged is raised only for the other two commands.
                _isProcessing = false;
                HangUpAllCommand?.RaiseCanExecuteChanged();
                HangUpCommand?.RaiseCanExecuteChanged();
            },
                () => !_isProcessing, null);

            HangUpAllCommand = new AsyncCommand(async obj =>
            {
                setCanExecuteCommandDisabled();
                await ExecuteCommand(async () =>
                {
                    var command = new IntercomHangAllCommand();
                    await _mediatr.Send(command);
                });
                _isProcessing = false;
                CallCommand?.RaiseCanExecuteChanged();
                HangUpCommand?.RaiseCanExecuteChanged();
            },
             () => !_isProcessing, null);

            HangUpCommand = new AsyncCommand(async obj =>
            {
                if (CallerSelectedItem == null)
                {
                    MessageBox.Show("Выберите элемент", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                setCanExecuteCommandDisabled();
                await ExecuteCommand(async () =>
                {
                    var command = new IntercomHangCommand { Id = CallerSelectedItem.Id };
                    await _mediatr.Send(command);
                });
                _isProcessing = false;
                CallCommand?.RaiseCanExecuteChanged();
                HangUpAllCommand?.RaiseCanExecuteChanged();
            },
                () => !_isProcessing, null);


            // Flips IsToneEnable first and sends the new value. If the send throws, the flag is
            // flipped back and the exception is rethrown so that ExecuteCommand reports it. For
            // example, true becomes false and false is sent; on failure the flag returns to true.
            ToneOffCommand = new AsyncCommand(
                async obj =>
                {
                    await ExecuteCommand(
                        async () =>
                        {
                            IsToneEnable = !IsToneEnable;
                            var command = new IntercomTurnToneCommand
                            {
                                ToneEnable = IsToneEnable
                            };

                            try
                            {
                                await _mediatr.Send(command);
                            }
                            catch
                            {
                                IsToneEnable = !IsToneEnable;
                                throw;
                            }
                        });

                    // Clears the shared processing flag, even though this command does not set it.
                    _isProcessing = false;
                },
                () => !_isProcessing);

            // The user's saved ringtone setting replaces the field's default of true.
            IsToneEnable = store.UserSettings.UserSettings.RingtoneEnabled;
        }

        /// <summary>
        /// True only with a selection whose state is neither Dialog nor OutCall. For example, an
        /// InCall or Off caller can be called.
        /// </summary>
        public bool CanCall
        {
            get
            {
                return   CallerSelectedItem != null
                      && CallerSelectedItem.State != CallerState.Dialog
                      && CallerSelectedItem.State != CallerState.OutCall;
            }
        }

        /// <summary>
        /// True for any selected caller whose state is not Off.
        /// </summary>
        public bool CanHangUp
        {
            get
            {
                return CallerSelectedItem != null 
                    && CallerSelectedItem.State != CallerState.Off;
            }
        }

        public bool CanHangUpAll
        {
            get
            {
                // True if at least one caller in the list has a state other than Off.
                return Callers.Where(i => i.State != CallerState.Off).Any();
            }
        }

        public bool _isToneEnable = true;
        public bool IsToneEnable
        {
            get => _isToneEnable;
            set => SetProperty(ref _isToneEnable, value);
        }


        /// <summary>
        /// Unhooks every old wrapper from its abonent and from _sort before building fresh wrappers
        /// from the store, so discarded wrappers no longer react to abonent changes.
        /// </summary>
        private void _updateCallerList(IntercomAbonentsSubStore callers, EventArgs args)
        {
            foreach (EmergencyCallerVM caller in Callers)
            {
                caller.UnBindEvents();
                caller.OnChanged -= _sort;
            }
            
            ObservableCollection<EmergencyCallerVM> newCallers = new ObservableCollection<EmergencyCallerVM>();

            foreach (IntercomAbonent item in _store.IntercomAbonents)
            {
                EmergencyCallerVM caller = new EmergencyCallerVM(item);
                caller.OnChanged += _sort;
                newCallers.Add(caller);
            }

            // Assigning the new collection raises the Callers notification. The sort that follows
            // replaces it again with the ordered version.
            Callers = newCallers;

            _sort();
        }

        /// <summary>
        /// Raised after every re-sort, once the Can* flags have been re-announced.
        /// </summary>
        public event OnSortedDelegate OnSorted;
        public delegate void OnSortedDelegate();

        private void _sort()
        {
            // Orders by the numeric value of the State enum, highest first, then by Type
            // ascending, then by Name. Assigning a new collection through the setter makes the
            // view rebind to the new order.
            Callers = new ObservableCollection<EmergencyCallerVM>(
                Callers
                 .OrderByDescending(i => i.State)
                .ThenBy(i => i.Type)
                .ThenBy(i => i.Name)
                .ToList()
                );

            _setAvailableOperations();
            OnSorted?.Invoke();
        }

        private void _setAvailableOperations()
        {
            OnPropertyChanged(nameof(CanHangUpAll));
            OnPropertyChanged(nameof(CanHangUp));
            OnPropertyChanged(nameof(CanCall));
        }

        /// <summary>
        /// Runs a request and swallows every exception. Validation and business-logic errors show
        /// their own message. Any other error is logged and replaced by a generic message, so
        /// callers of this method always continue after the await.
        /// </summary>
        private async Task ExecuteCommand(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (ValidationException e)
            {
                MessageBox.Show(e.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (BusinessLogicException e)
            {
                MessageBox.Show(e.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error tech connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the store subscription and every wrapper's abonent and sort subscriptions,
        /// mirroring what the constructor and _updateCallerList attached.
        /// </summary>
        public void Close()
        {
            if (_store.IntercomAbonents != null)
            {
                _store.IntercomAbonents.Changed.Event -= _updateCallerList;
            }

            foreach (EmergencyCallerVM caller in Callers)
            {
                caller.UnBindEvents();
                caller.OnChanged -= _sort;
            }
        }


    }
}
