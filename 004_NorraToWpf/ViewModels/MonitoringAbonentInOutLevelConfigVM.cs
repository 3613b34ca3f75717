/*
 * Shows one abonent's input and output gains and live signal levels, and writes gain changes back
 * through MediatR. AbonentChange subscribes to the abonent's Changed and Signal events and copies
 * their values into bindable properties. Each command sends a ChangeAbonentGainCommand carrying
 * both gains. The set commands take the new value from a SetInGainParameter and call ActionSuccess
 * only after the send returns; save sends the current pair. Validation and business-logic errors
 * show their own message, and any other exception shows a fixed one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels
{
    public class MonitoringAbonentInOutLevelConfigVM : ViewModelBase
    {
        /// <summary>
        /// Assigned last in AbonentChange, so it still holds the previous abonent while that
        /// abonent's handlers are removed.
        /// </summary>
        public Abonent Abonent { get; protected set; }
        protected IMediator Mediatr { get; }
        public string InGainTitle { get;  } = "Вход";
        public string OutGainTitle { get;  } = "Выход";

        /// <summary>
        /// Nullable live level filled by Signal_Event from the abonent's Signal.
        /// </summary>
        private double? _signalIn;
        public double? SignalIn
        {
            get => _signalIn;
            set => SetProperty(ref _signalIn, value);
        }

        private double? _signalOut;
        public double? SignalOut
        {
            get => _signalOut;
            set => SetProperty(ref _signalOut, value);
        }
        
        private double _inGain;
        public double InGain
        {
            get => _inGain;
            set => SetProperty(ref _inGain, value);
        }
        
        private double _outGain;
        public double OutGain
        {
            get => _outGain;
            set => SetProperty(ref _outGain, value);
        }
        
        /// <summary>
        /// Set only in the constructor, from Title, or from Id when Title is null or empty;
        /// AbonentChange leaves it as it is.
        /// </summary>
        public string AbonentName { get; }

        private ICommand _setOutGainCommand;

        /// <summary>
        /// Built on first read and cached. Sends Res as OutGain and resends the current InGain;
        /// OutGain itself is not assigned here.
        /// </summary>
        public ICommand SetOutGainCommand => _setOutGainCommand ?? (_setOutGainCommand = 
                                                 new DelegateCommand( async obj =>
        {
            // The cast and the Res read run before the try, so a parameter of another type throws
            // outside the message-box handling.
            var param = (SetInGainParameter)obj;
            var res = param.Res;
            try
            {
                await Mediatr.Send(new ChangeAbonentGainCommand
                {
                    Id = Abonent.Id,
                    OutGain = res,
                    InGain = InGain
                });
                // Reached only when Send completes without throwing.
                param.ActionSuccess();
            }
            catch (ValidationException exception)
            {
                MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (BusinessLogicException exception)
            {
                MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (Exception)
            {
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName,
                    MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }));

        private DelegateCommand _setInGainCommand;

        /// <summary>
        /// Works like SetOutGainCommand: Res becomes InGain and the current OutGain is resent
        /// unchanged.
        /// </summary>
        public DelegateCommand SetInGainCommand => _setInGainCommand ?? (_setInGainCommand = 
                                                       new DelegateCommand( async obj =>
        {
            var param = (SetInGainParameter)obj;
            var res = param.Res;
            try
            {
                await Mediatr.Send(new ChangeAbonentGainCommand
                {
                    Id = Abonent.Id,
                    InGain = res,    
                    OutGain = OutGain
                });
                param.ActionSuccess();
            }
            catch (ValidationException exception)
            {
                MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (BusinessLogicException exception)
            {
                MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (Exception)
            {
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName,
                    MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }));
        
        private DelegateCommand _setSaveCommand;
        /// <summary>
        /// Sends the gains as they stand; it takes no parameter and calls no callback.
        /// </summary>
        public DelegateCommand SaveCommand => _setSaveCommand ?? (_setSaveCommand = 
                                                           new DelegateCommand(async obj =>
            {
                try
                {
                    await Mediatr.Send(new ChangeAbonentGainCommand
                    {
                        Id = Abonent.Id,
                        InGain = InGain,    
                        OutGain = OutGain
                    });
                }
                catch (ValidationException exception)
                {
                    MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                catch (BusinessLogicException exception)
                {
                    MessageBox.Show(exception.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                catch (Exception)
                {
                    MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName,
                        MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }));

        /// <summary>
        /// ActionSuccess must be set, since it is invoked after each successful send.
        /// </summary>
        public class SetInGainParameter
        {
            public double Res { get; set; }
            public Action ActionSuccess { get; set; }
        }

        /// <summary>
        /// abonent must be non-null because its Title and Id are read before anything else.
        /// </summary>
        public MonitoringAbonentInOutLevelConfigVM(Abonent abonent, IMediator mediatr)
        {
            this.Mediatr = mediatr;
            AbonentName = string.IsNullOrEmpty(abonent.Title) ? abonent.Id : abonent.Title;
            AbonentChange(abonent);
        }

        /// <summary>
        /// Handlers come off the old abonent before going onto the new one, so passing the same
        /// abonent again does not double-subscribe. Both handlers are then called directly to load
        /// the current values at once.
        /// </summary>
        public void AbonentChange(Abonent abonent)
        {
            if (Abonent != null)
            {
                Abonent.Signal.Event.Event -= Signal_Event;
                Abonent.Changed.Event -= Changed_Event;
            }
            
            abonent.Signal.Event.Event += Signal_Event;
            abonent.Changed.Event += Changed_Event;
            
            Changed_Event(abonent, new EventArgs());
            Signal_Event(abonent.Signal, new EventArgs());
            Abonent = abonent;
        }

        /// <summary>
        /// Runs on each Changed event and once from AbonentChange.
        /// </summary>
        private void Changed_Event(Abonent sender, EventArgs args)
        {
            InGain = sender.InGain;
            OutGain = sender.OutGain;
        }
        
        private void Signal_Event(Signal sender, EventArgs args)
        {
            SignalIn = sender.In;
            SignalOut = sender.Out;
        }
    }
}
