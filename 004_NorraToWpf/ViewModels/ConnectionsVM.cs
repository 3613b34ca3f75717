/*
 * Keeps a list of active connections built from the store's abonents. Every abonent with a
 * Communication contributes it, duplicates are collapsed, and the list is rebuilt whenever a bound
 * abonent's connection changes or the device list changes. A device-list change can add or remove
 * abonents, so the per-abonent handlers are rebound before the rebuild. Disconnect, lock and
 * unlock send MediatR commands for the selected connection and report failures in message boxes.
 * UnbindEvents detaches from the store and from every bound abonent.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Активные соединения: соединения абонентов из DomainStore, обновляются по событиям абонентов и устройств
    /// </summary>
    public class ConnectionsVM : ViewModelBase
    {
        private readonly IMediator _mediatr;
        private readonly DomainStore _store;
        private readonly ILogger<ConnectionsVM> _logger;
        /// <summary>
        /// The abonents currently subscribed to. Because this list is kept, handlers can be removed
        /// from exactly these objects even after the store's list has changed.
        /// </summary>
        private List<Abonent> _boundAbonents = new List<Abonent>();

        /// <summary>
        /// Raised after every rebuild so the view can adjust its columns.
        /// </summary>
        public event Action CheckColums;

        public ObservableCollection<ActiveConnectionView> VisibleActiveConnections { get; set; }

        private ActiveConnectionView _selectedConnection;
        public ActiveConnectionView SelectedConnection
        {
            get => _selectedConnection;
            set => SetProperty(ref _selectedConnection, value);
        }

        public ICommand DisconnectCommand { get; set; }
        public ICommand LockCommand { get; set; }
        public ICommand UnlockCommand { get; set; }

        public ConnectionsVM(IMediator mediatr, DomainStore store, ILogger<ConnectionsVM> logger)
        {
            _mediatr = mediatr;
            _store = store;
            _logger = logger;

            VisibleActiveConnections = new ObservableCollection<ActiveConnectionView>();
            // With nothing selected, CommunicationId is null and the command is still sent; any
            // resulting error is shown by Send.
            DisconnectCommand = new AsyncCommand(_ => Send(new DisconnectCommand { CommunicationId = SelectedConnection?.Communication.Id }));
            LockCommand = new AsyncCommand(_ => Send(new LockConnectionCommand { CommunicationId = SelectedConnection?.Communication.Id }));
            UnlockCommand = new AsyncCommand(_ => Send(new UnlockConnectionCommand { CommunicationId = SelectedConnection?.Communication.Id }));

            _store.Devices.ChangedFullList.Event += DevicesChanged;
            BindAbonents();
            UpdateConnections();
        }

        public void UnbindEvents()
        {
            _store.Devices.ChangedFullList.Event -= DevicesChanged;
            foreach (var abonent in _boundAbonents)
                abonent.ConnectionChanged.Event -= AbonentConnectionChanged;
            _boundAbonents.Clear();
        }

        /// <summary>
        /// Old subscriptions are removed first. Otherwise an abonent that survives a refresh would
        /// be subscribed twice and would trigger two rebuilds per change.
        /// </summary>
        private void BindAbonents()
        {
            foreach (var abonent in _boundAbonents)
                abonent.ConnectionChanged.Event -= AbonentConnectionChanged;

            _boundAbonents = _store.Abonents.ToList();
            foreach (var abonent in _boundAbonents)
                abonent.ConnectionChanged.Event += AbonentConnectionChanged;
        }

        private void DevicesChanged(DevicesSubStore sender, DevicesSubStoreChangedEventArgs args)
        {
            BindAbonents();
            UpdateConnections();
        }

        private void AbonentConnectionChanged(Abonent sender, EventArgs args)
        {
            UpdateConnections();
        }

        private void UpdateConnections()
        {
            // Distinct collapses one Communication shared by several abonents: a dialog between
            // abonents A and B gives one row, not two. Equality follows Communication's own
            // Equals.
            var connections = _store.Abonents.Where(x => x.Communication != null).Select(x => x.Communication).Distinct().ToList();

            // The collection is cleared and refilled rather than updated in place, so every
            // rebuild creates new ActiveConnectionView objects.
            VisibleActiveConnections.Clear();
            foreach (var connection in connections)
                VisibleActiveConnections.Add(new ActiveConnectionView(connection));

            CheckColums?.Invoke();
        }

        /// <summary>
        /// Разъединение, блокировка или разблокировка выбранного соединения
        /// </summary>
        private async Task Send(IRequest command)
        {
            try
            {
                await _mediatr.Send(command);
            }
            catch (ValidationException valEx)
            {
                // Only the first validation error is shown; with no errors the box has no text.
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
