/*
 * View model for one matrix row or column header. It represents a device when Abonent is null, and
 * one of that device's abonents otherwise. It turns click, drag and drop commands, plus domain
 * events from its abonent or device, into its own events. It also keeps HasConnected and IsMain
 * derived from the current connection. BindEvents and UnBindEvents must be called in pairs while
 * the header refers to the same object, because each acts only on what IsAbonent selects at call
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels.Admin
{
    /// <summary>
    /// Заголовок строки или столбца матрицы администратора: устройство (Abonent = null) или абонент устройства.
    /// </summary>
    public class HeaderItem : ViewModelBase
    {
        public delegate void OnClickedDelegate(HeaderItem sender);
        public event OnClickedDelegate OnClicked;

        /// <summary>
        /// Raised only when IsOvered actually changes, with the new value.
        /// </summary>
        public delegate void OnHoverChangedDelegate(HeaderItem sender, bool isOvered);
        public event OnHoverChangedDelegate OnHoverChanged;

        public delegate void OnCommunicationChangeDelegate(HeaderItem sender);
        public event OnCommunicationChangeDelegate OnCommunicationChange;

        /// <summary>
        /// Raised when the device reports a change in its abonents; the device's arguments are
        /// passed on.
        /// </summary>
        public delegate void OnChangedAbonentsOrderDelegate(HeaderItem sender, DeviceAbonentsChangedEventArgs args);
        public event OnChangedAbonentsOrderDelegate OnChangedAbonentsOrder;

        public delegate void OnDroppedDelegate();
        public event OnDroppedDelegate OnDropped;

        public delegate void OnDraggedDelegate(HeaderItem sender);
        public event OnDraggedDelegate OnDragged;

        public ICommand ClickCommand { get; }
        public ICommand DragCommand { get; }
        public ICommand DroppedCommand { get; }

        private Device _device;
        public Device Device
        {
            get => _device;
            // The private setter is used by Update, so bindings are notified of the new device.
            private set => SetProperty(ref _device, value);
        }

        private Abonent _abonent;
        public Abonent Abonent
        {
            get => _abonent;
            private set
            {
                SetProperty(ref _abonent, value);
                // IsAbonent is announced on every assignment, even when the abonent did not
                // change.
                OnPropertyChanged(nameof(IsAbonent));
            }
        }

        public bool IsAbonent => Abonent != null;

        /// <summary>
        /// Falls back to Id when the title is null or empty. Title has no backing field, so Update
        /// and the Changed handlers announce it explicitly.
        /// </summary>
        public string Title => IsAbonent
            ? (string.IsNullOrEmpty(Abonent.Title) ? Abonent.Id : Abonent.Title)
            : (string.IsNullOrEmpty(Device.Title) ? Device.Id : Device.Title);

        private HeaderTypeValue _headerType = HeaderTypeValue.None;
        public HeaderTypeValue HeaderType
        {
            get => _headerType;
            set => SetProperty(ref _headerType, value);
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private bool _isHidden;
        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        private bool _isMain;
        public bool IsMain
        {
            get => _isMain;
            set => SetProperty(ref _isMain, value);
        }

        private bool _isDragging;
        public bool IsDragging
        {
            get => _isDragging;
            set => SetProperty(ref _isDragging, value);
        }

        private bool _canBeAccept;
        public bool CanBeAccept
        {
            get => _canBeAccept;
            set => SetProperty(ref _canBeAccept, value);
        }

        private bool _hasConnected;
        public bool HasConnected
        {
            get => _hasConnected;
            set => SetProperty(ref _hasConnected, value);
        }

        private bool _isOvered;
        public bool IsOvered
        {
            get => _isOvered;
            set
            {
                // The hover event fires only when SetProperty reports a changed value.
                if (SetProperty(ref _isOvered, value))
                {
                    OnHoverChanged?.Invoke(this, value);
                }
            }
        }

        public HeaderItem(Device device, Abonent abonent)
        {
            _device = device;
            _abonent = abonent;
            // Abonent headers start hidden; device headers start visible.
            _isHidden = IsAbonent;
            // Connection flags are computed before any events are bound.
            UpdateConnectionState();

            // The commands ignore their parameter and forward to the events, passing this header
            // as sender where the delegate takes one.
            ClickCommand = new DelegateCommand(_ => OnClicked?.Invoke(this));
            DragCommand = new DelegateCommand(_ => OnDragged?.Invoke(this));
            DroppedCommand = new DelegateCommand(_ => OnDropped?.Invoke());
        }

        /// <summary>
        /// Абоненты, соединённые с абонентом заголовка (для устройства - с любым из его абонентов).
        /// </summary>
        public IEnumerable<Abonent> GetConnectedAbonent()
        {
            // For a device, each of its abonents takes part. Abonents without a communication are
            // skipped, and each of the others contributes the other members of its communication.
            // For example, device abonents A and B in one communication with C yield B, C and A,
            // each once after Distinct.
            var abonents = IsAbonent ? new List<Abonent> { Abonent } : Device.Abonents.ToList();
            return abonents
                .Where(a => a.Communication != null)
                .SelectMany(a => a.Communication.Abonents.Where(c => c != a))
                .Distinct();
        }

        /// <summary>
        /// Covers all four abonent/device pairings; two devices are compared through
        /// Device.IsConnectedWith.
        /// </summary>
        public bool IsConnected(HeaderItem other)
        {
            if (IsAbonent && other.IsAbonent)
            {
                return Abonent.IsConnectedWith(other.Abonent);
            }

            if (IsAbonent)
            {
                return Abonent.IsConnectedWith(other.Device);
            }

            if (other.IsAbonent)
            {
                return other.Abonent.IsConnectedWith(Device);
            }

            return Device.IsConnectedWith(other.Device);
        }

        /// <summary>
        /// Переносит в заголовок устройство, абонента и состояние заново построенного заголовка.
        /// </summary>
        public void Update(HeaderItem newHeader)
        {
            // Properties are assigned through their setters so each change notifies bindings.
            Device = newHeader.Device;
            Abonent = newHeader.Abonent;
            HeaderType = newHeader.HeaderType;
            Selected = newHeader.Selected;
            IsHidden = newHeader.IsHidden;
            // A replaced header never keeps a drag in progress.
            IsDragging = false;
            CanBeAccept = false;
            // Connection flags are recomputed for the new abonent or device.
            UpdateConnectionState();
            OnPropertyChanged(nameof(Title));
        }

        public void BindEvents()
        {
            if (IsAbonent)
            {
                Abonent.ConnectionChanged.Event += Abonent_ConnectionChanged;
                Abonent.Changed.Event += Abonent_Changed;
            }
            else
            {
                Device.AbonentsChanged.Event += Device_AbonentsChanged;
                Device.Changed.Event += Device_Changed;
            }
        }

        public void UnBindEvents()
        {
            if (IsAbonent)
            {
                Abonent.ConnectionChanged.Event -= Abonent_ConnectionChanged;
                Abonent.Changed.Event -= Abonent_Changed;
            }
            else
            {
                Device.AbonentsChanged.Event -= Device_AbonentsChanged;
                Device.Changed.Event -= Device_Changed;
            }
        }

        private void UpdateConnectionState()
        {
            if (IsAbonent)
            {
                // Main only when this abonent is its communication's master; without a
                // communication, IsMain is false.
                HasConnected = Abonent.HasConnection;
                IsMain = Abonent.Communication?.MasterAbonent == Abonent;
            }
            else
            {
                // A device counts as connected when any of its abonents has a connection, and it
                // is never main.
                HasConnected = Device.Abonents.Any(a => a.HasConnection);
                IsMain = false;
            }
        }

        private void Abonent_ConnectionChanged(Abonent sender, EventArgs args)
        {
            // Flags are updated before the event, so listeners read the new HasConnected and
            // IsMain.
            UpdateConnectionState();
            OnCommunicationChange?.Invoke(this);
        }

        private void Abonent_Changed(Abonent sender, EventArgs args)
        {
            OnPropertyChanged(nameof(Title));
        }

        private void Device_AbonentsChanged(Device sender, DeviceAbonentsChangedEventArgs args)
        {
            OnChangedAbonentsOrder?.Invoke(this, args);
        }

        private void Device_Changed(Device sender, EventArgs args)
        {
            OnPropertyChanged(nameof(Title));
        }
    }
}
