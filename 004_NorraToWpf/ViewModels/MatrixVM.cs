/*
 * Drives a two-axis matrix of headers. Both the vertical and the horizontal header lists are built
 * from the store's devices, each device followed by its abonents, and they are rebuilt or trimmed
 * when the store raises device-change events. Clicks on headers and cells change which devices are
 * open and which abonents are selected, and dragging a vertical header reorders both axes and
 * sends an order command through the mediator. The selection kept in _selectedItems feeds the Can*
 * properties and the connect, disconnect and lock commands. Each header change is queued with
 * AdminMatrixContentUpdater.AddUpdatedHeader and applied by a later UpdateContent,
 * UpdateExistsContent or UpdateContentCache call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Domain;
using NorraTo.Domain.Models;
using NorraTo.Wpf.Controls;
using NorraTo.Wpf.Extensions;
using NorraTo.Wpf.ViewModels.Admin;
using NorraTo.Wpf.ViewModels.DragDrop;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Acts as the shared state that AdminMatrixContentUpdater reads and writes through the
    /// instance passed as its first argument. Its header lists, ContentReal and VirtualCanvas are
    /// what the updater works on.
    /// </summary>
    public class MatrixVM : ViewModelBase
    {
        #region ItemSource
        /// <summary>
        /// Bound in the constructor to DoCollapse, which expands or collapses every device on both
        /// axes in a single step.
        /// </summary>
        public ICommand CollapseCommand { get; set; }

        private readonly IMediator _mediatr;
        private DomainStore _store;
        private ILogger<MatrixVM> _logger;
        /// <summary>
        /// Holds the abonent headers the user has selected, from either axis. The same abonent can
        /// appear twice through its vertical and its horizontal header, which is why every Can*
        /// property and command applies Distinct on abonents. Only Reset clears it, and
        /// RemoveSelected shrinks it.
        /// </summary>
        private List<HeaderItem> _selectedItems = new List<HeaderItem>();
        /// <summary>
        /// Decides what an abonent-header click does in abonentHeader_Click. Reset, and the finally
        /// block of ConnectAsGroup, return it to Default.
        /// </summary>
        private AdminMatrixState _state = AdminMatrixState.Default;

        public AdminMatrixState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        private HeaderTypeValue _direction = HeaderTypeValue.Vertical;
        public HeaderTypeValue Direction
        {
            get => _direction;
            set => SetProperty(ref _direction, value);
        }

        /// <summary>
        /// A Thickness string in "left,top,right,bottom" form. The constructor sets only the left
        /// part, truncating Dimensions.GetMarginLeftFakeScroll to an int: 37.8 gives "37,0,0,0".
        /// </summary>
        private string _marginFakeScroll = "0,0,0,0";
        public string MarginFakeScroll
        {
            get => _marginFakeScroll;
            set => SetProperty(ref _marginFakeScroll, value);
        }

        /// <summary>
        /// Sizing values the view binds to. Their defaults come from Dimensions, except the
        /// vertical header width, which starts at 200.
        /// </summary>
        private double _matrixContentMaxWidth = Dimensions.MatrixContentMaxWidth;
        public double MatrixContentMaxWidth
        {
            get => _matrixContentMaxWidth;
            set => SetProperty(ref _matrixContentMaxWidth, value);
        }

        private double _matrixHeaderVerticalMaxWidth = 200;
        public double MatrixHeaderVerticalMaxWidth
        {
            get => _matrixHeaderVerticalMaxWidth;
            set => SetProperty(ref _matrixHeaderVerticalMaxWidth, value);
        }

        private double _matrixContentMaxHeight = Dimensions.MatrixContentMaxHeight;
        public double MatrixContentMaxHeight
        {
            get => _matrixContentMaxHeight;
            set => SetProperty(ref _matrixContentMaxHeight, value);
        }

        private int _fakeScrollWidth = Dimensions.FakeScrollWidth;
        public int FakeScrollWidth
        {
            get => _fakeScrollWidth;
            set => SetProperty(ref _fakeScrollWidth, value);
        }

        /// <summary>
        /// True while at least one abonent header on either axis is visible. openDevice recomputes
        /// it from the headers. DoCollapse sets it directly and reads it to decide between
        /// collapsing and expanding.
        /// </summary>
        private bool _hasOpenedDevice = false;
        public bool HasOpenedDevice
        {
            get => _hasOpenedDevice;
            set => SetProperty(ref _hasOpenedDevice, value);
        }

        /// <summary>
        /// The setter raises change notification by name. The constructor writes the backing field
        /// directly, so the initial lists raise no notification.
        /// </summary>
        public ObservableCollection<HeaderItem> HorizontalHeader
        {
            get => _horizontalHeader;
            set
            {
                _horizontalHeader = value;
                OnPropertyChanged("HorizontalHeader");
            }
        }

        public ObservableCollection<HeaderItem> VerticalHeader
        {
            get => _verticalHeader;
            set
            {
                _verticalHeader = value;
                OnPropertyChanged("VerticalHeader");
            }
        }

        /// <summary>
        /// The list of matrix shapes the content updater works on. Setting it raises no
        /// notification. headerItem_CommunicationChange treats every item in it as a MatrixShape.
        /// </summary>
        public List<IVirtualChild> ContentReal
        {
            get => _contentReal;
            set => _contentReal = value;
        }


        /// <summary>
        /// Found by InitVirtualCanvasControl. It stays null if no MatrixControl is in the main
        /// window's visual tree when the lookup runs.
        /// </summary>
        private VirtualCanvas _grid;
        public VirtualCanvas VirtualCanvas => _grid;

        /// <summary>
        /// Hands the redraw to AdminMatrixContentUpdater, which does a full rebuild when
        /// allContentUpdating is true and a partial update otherwise. A failure is logged and then
        /// rethrown, so the click or command that triggered the redraw still sees the exception.
        /// </summary>
        private void updateContent(bool allContentUpdating = false)
        {
            try
            {
                AdminMatrixContentUpdater.UpdateContent(this, allContentUpdating);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "UpdateContent error");
                throw;
            }
        }

        /// <summary>
        /// Each list holds, per device in store order, the device header followed by that device's
        /// abonent headers. A list index is therefore a row or column of the matrix, and content
        /// items refer to headers by that index.
        /// </summary>
        public ObservableCollection<HeaderItem> _horizontalHeader = new ObservableCollection<HeaderItem>();

        public ObservableCollection<HeaderItem> _verticalHeader = new ObservableCollection<HeaderItem>();

        public List<IVirtualChild> _contentReal = new List<IVirtualChild>();
        /// <summary>
        /// Creates HeaderItem instances for a device and optional abonent. A null abonent gives a
        /// device header.
        /// </summary>
        private ViewModelFactory _vmFactory;

        #endregion

        /// <summary>
        /// If the clicked header or any header already selected belongs to a connection, the whole
        /// selection is cleared first, so a connected group is never mixed with other picks. For a
        /// connected header, the partner abonents on the opposite axis are selected, and the
        /// devices holding them are opened. Every changed header is queued for redraw, and the
        /// caller flushes the queue.
        /// </summary>
        private void AddSelected(HeaderItem sender)
        {
            var hasConnected = _selectedItems.Where(i => i.HasConnected).Any();
            if (sender.HasConnected || hasConnected)
            {
                Reset();
            }

            if (sender.HasConnected)
            {
                var connectedAbonents = sender.GetConnectedAbonent().ToList();
                var connectedDevices = connectedAbonents.Select(a => a.Device).ToList();
                // Partners are looked up on the other axis, because a connection shows as the
                // crossing of a vertical and a horizontal header. A vertical sender therefore
                // searches HorizontalHeader, and a horizontal sender searches VerticalHeader.
                var outHeader = sender.HeaderType == HeaderTypeValue.Vertical ? HorizontalHeader : VerticalHeader;
                foreach (var header in outHeader)
                {
                    if (header.IsAbonent && connectedAbonents.Contains(header.Abonent))
                    {
                        if (!header.Selected)
                        {
                            header.Selected = true;
                            AdminMatrixContentUpdater.AddUpdatedHeader(this, header);
                        }

                        if (!_selectedItems.Contains(header))
                        {
                            _selectedItems.Add(header);
                        }
                    }

                    // This runs for any header whose device hosts a connected partner. A device
                    // header is selected, which marks that device as open. An abonent header of
                    // that device is only made visible and is not added to the selection unless it
                    // matched the partner check above.
                    if (connectedDevices.Contains(header.Device))
                    {
                        if (!header.IsAbonent)
                        {
                            if (!header.Selected)
                            {
                                header.Selected = true;
                                AdminMatrixContentUpdater.AddUpdatedHeader(this, header);
                            }
                        }
                        else
                        {
                            if (header.IsHidden)
                            {
                                header.IsHidden = false;
                                AdminMatrixContentUpdater.AddUpdatedHeader(this, header);
                            }
                        }
                    }
                }
            }
            
            // The sender is marked only after the possible Reset above, so Reset cannot undo its
            // selection.
            if (!sender.Selected)
            {
                sender.Selected = true;
                AdminMatrixContentUpdater.AddUpdatedHeader(this, sender);
            }

            // The Contains check keeps the same header instance from being listed twice when it is
            // clicked again or pulled in as a partner.
            if (!_selectedItems.Contains(sender))
            {
                _selectedItems.Add(sender);
            }
        }

        /// <summary>
        /// A connected abonent was selected together with its group in AddSelected, so deselecting
        /// it drops the whole selection through Reset. Otherwise only this header is cleared, and
        /// it is queued for redraw only if it was actually in the list.
        /// </summary>
        private void RemoveSelected(HeaderItem sender)
        {
            if (sender.HasConnected)
            {
                Reset();
                return;
            }

            sender.Selected = false;
            if (_selectedItems.Contains(sender))
            {
                _selectedItems.Remove(sender);
                AdminMatrixContentUpdater.AddUpdatedHeader(this, sender);
            }
        }

        /// <summary>
        /// Builds fresh headers in store order. Devices A (abonents a1, a2) and B (abonent b1) give
        /// [A, a1, a2, B, b1], each header tagged with the requested axis.
        /// </summary>
        private ObservableCollection<HeaderItem> _createHeaderList(HeaderTypeValue headerType)
        {
            var headers = new ObservableCollection<HeaderItem>();
            foreach (var device in _store.Devices)
            {
                var header = _vmFactory.CreateHeaderItem(device, null);
                header.HeaderType = headerType;
                headers.Add(header);
                foreach (var abonent in device.Abonents)
                {
                    header = _vmFactory.CreateHeaderItem(device, abonent);
                    header.HeaderType = headerType;
                    headers.Add(header);
                }
            }

            return headers;
        }

        /// <summary>
        /// Calls BindEvents and then subscribes handlers by header kind. Device headers get click
        /// and abonent-order handlers. Abonent headers get click, hover and communication handlers.
        /// Both kinds get drag and drop. Each call adds one more subscription, so _updateHeaders
        /// and Close remove the same set before headers are reused or dropped.
        /// </summary>
        private void _setEventsForHeader(HeaderTypeValue headerType)
        {
            var headers = headerType == HeaderTypeValue.Vertical ? VerticalHeader : HorizontalHeader;
            foreach (var header in headers)
            {
                header.BindEvents();
                if (!header.IsAbonent)
                {
                    header.OnClicked += deviceHeader_Click;
                    header.OnChangedAbonentsOrder += deviceHeader_AbonentsSorted;
                }
                else
                {
                    header.OnClicked += abonentHeader_Click;
                    header.OnHoverChanged += headerItem_HoverChanged;
                    header.OnCommunicationChange += headerItem_CommunicationChange;
                }
                header.OnDropped += headerItem_Drop;
                header.OnDragged += headerItem_Drag;
            }
        }

        /// <summary>
        /// Reconciles the live collection with a freshly built list in place instead of replacing
        /// it, so the view keeps the same collection object. It records which devices were open and
        /// which abonents were selected, unsubscribes every header, trims or grows the list,
        /// refreshes each position, restores open and selected state, and resubscribes.
        /// </summary>
        private void _updateHeaders(ObservableCollection<HeaderItem> newHeaders, HeaderTypeValue headerType)
        {
            var headers = headerType == HeaderTypeValue.Vertical ? VerticalHeader : HorizontalHeader;
            // On a given axis, a device is open exactly when its device header is selected.
            var openedDevices = headers.Where(i => i.Selected && !i.IsAbonent).Select(i => i.Device).ToList();
            var selectedAbonents = _selectedItems.Where(i => i.HeaderType == headerType).Select(i => i.Abonent).ToList();

            foreach (var header in headers)
            {
                header.UnBindEvents();
                if (!header.IsAbonent)
                {
                    header.OnClicked -= deviceHeader_Click;
                    header.OnChangedAbonentsOrder -= deviceHeader_AbonentsSorted;
                }
                else
                {
                    header.OnClicked -= abonentHeader_Click;
                    header.OnHoverChanged -= headerItem_HoverChanged;
                    header.OnCommunicationChange -= headerItem_CommunicationChange;
                }
                header.OnDropped -= headerItem_Drop;
                header.OnDragged -= headerItem_Drag;
            }

            var removedHeaders = new List<HeaderItem>();
            // Surplus tail entries are collected first and removed afterwards. If the old list has
            // 7 items and the new one 5, the headers at positions 5 and 6 are removed.
            if (newHeaders.Count < headers.Count)
            {
                for (int i = newHeaders.Count; i < headers.Count; i++)
                {
                    removedHeaders.Add(headers[i]);
                }

                foreach (var header in removedHeaders)
                {
                    headers.Remove(header);
                }
            }

            // The existing instance at position i takes the data of newHeaders[i] through Update.
            // Freshly built objects are inserted only at positions past the old count.
            for (int i = 0; i < newHeaders.Count; i++)
            {
                var newHeader = newHeaders[i];
                if (i >= headers.Count)
                {
                    headers.Add(newHeader);
                }
                else
                {
                    headers[i].Update(newHeader);
                }
            }

            // Earlier state is matched by device and abonent identity rather than by position,
            // because a reorder can move items. This pass only sets Selected to true or reveals
            // abonents; it never clears anything.
            foreach (var header in headers)
            {
                if (!header.IsAbonent)
                {
                    if (openedDevices.Contains(header.Device))
                    {
                        header.Selected = true;
                    }
                }
                else
                {
                    if (openedDevices.Contains(header.Device))
                    {
                        header.IsHidden = false;
                    }

                    if (selectedAbonents.Contains(header.Abonent))
                    {
                        header.Selected = true;
                    }
                }
            }

            _setEventsForHeader(headerType);
        }

        /// <summary>
        /// Rebuilds the vertical axis and then the horizontal one from the store's current device
        /// list. Callers follow it with AdminMatrixContentUpdater.UpdateContentCache so the content
        /// matches the new order.
        /// </summary>
        private void _recreateHeaders()
        {
            var recreate = new Action<HeaderTypeValue>(headerType =>
            {
                var newHeaders = _createHeaderList(headerType);
                _updateHeaders(newHeaders, headerType);
            });
            recreate(HeaderTypeValue.Vertical);
            recreate(HeaderTypeValue.Horizontal);
        }

        /// <summary>
        /// Handles both store events. Added always rebuilds the headers. Changed rebuilds only if
        /// the sequence of device ids differs from the device headers on the vertical axis: old
        /// [1,2,3] and new [1,3,2] differ at index 1, so the headers are rebuilt, while an
        /// identical sequence leaves them untouched. Removed drops the headers of that device from
        /// both axes.
        /// </summary>
        private void _changedDeviceList(DevicesSubStore sender, DevicesSubStoreChangedEventArgs args)
        {
            if (args.EventType == DevicesSubStoreChangedEventArgs.ChangeType.Added
                || args.EventType == DevicesSubStoreChangedEventArgs.ChangeType.Changed)
            {
                var needRecreate = true;
                if (args.EventType == DevicesSubStoreChangedEventArgs.ChangeType.Changed)
                {
                    needRecreate = false;
                    var newDeviceIds = _store.Devices.Select(i => i.Id).ToList();
                    // Only the vertical axis is compared, because _recreateHeaders rebuilds both
                    // axes together from the same store list.
                    var oldDeviceIds = VerticalHeader
                        .Where(i => !i.IsAbonent)
                        .Select(h => h.Device.Id).ToList();

                    if (newDeviceIds.Count == oldDeviceIds.Count)
                    {
                        for (int i = 0; i < newDeviceIds.Count; i++)
                        {
                            if (!newDeviceIds[i].Equals(oldDeviceIds[i]))
                            {
                                needRecreate = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        needRecreate = true;
                    }
                }

                if (needRecreate)
                {
                    _recreateHeaders();
                    AdminMatrixContentUpdater.UpdateContentCache(this);
                }
            }

            if (args.EventType == DevicesSubStoreChangedEventArgs.ChangeType.Removed)
            {
                var needUpdate = false;
                // The device's headers are copied with ToList before removal, because removing
                // from the ObservableCollection while enumerating it would throw. Each header is
                // deselected first; for a connected abonent, that clears the whole selection.
                var removeDeviceHeaders = new Action<ObservableCollection<HeaderItem>>(headerItems =>
                {
                    var deviceHeaders = headerItems.Where(i => i.Device == args.Device).ToList();
                    if (deviceHeaders.Count > 0)
                    {
                        needUpdate = true;
                        foreach (var header in deviceHeaders)
                        {
                            RemoveSelected(header);
                            headerItems.Remove(header);
                        }
                    }
                });
                removeDeviceHeaders(VerticalHeader);
                removeDeviceHeaders(HorizontalHeader);

                if (needUpdate)
                {
                    updateContent();
                }
            }
        }

        #region Init
        /// <summary>
        /// Order matters here. Both header lists must exist and be wired before
        /// updateContent(true), because the updater reads them. The canvas lookup also runs before
        /// that first full update.
        /// </summary>
        public MatrixVM(
            IMediator mediatr,
            DomainStore store,
            ILogger<MatrixVM> logger,
            ViewModelFactory vmFactory)
        {
            _logger = logger;
            _store = store;
            _store.Devices.Changed.Event += _changedDeviceList;
            _store.Devices.ChangedFullList.Event += _changedDeviceList;
            _vmFactory = vmFactory;
            _mediatr = mediatr;

            // Left margin only, truncated to an int. A value of 37.8 becomes "37,0,0,0".
            MarginFakeScroll = $"{(int)Dimensions.GetMarginLeftFakeScroll()},0,0,0";

            _verticalHeader = _createHeaderList(HeaderTypeValue.Vertical);
            _setEventsForHeader(HeaderTypeValue.Vertical);

            _horizontalHeader = _createHeaderList(HeaderTypeValue.Horizontal);
            _setEventsForHeader(HeaderTypeValue.Horizontal);

            CollapseCommand = new DelegateCommand(DoCollapse);

            InitVirtualCanvasControl();
            updateContent(true);

            // These DragDrop settings are static and therefore shared process-wide. The container
            // and target names refer to elements in the view, and the preview control receives
            // this view model.
            DragDrop.DragDrop.OnPreviewMouseMoveDone += DragDrop_OnPreviewMouseMoved;
            DragDrop.DragDrop.DefaultDragDropContainerName = "OverlayCanvas";
            DragDrop.DragDrop.DefaultDragDropTargetName = "HeaderVerticalScroll";
            DragDrop.DragDrop.DefaultDragDropPreviewControl =
                new VerticalHeaderDragPreview(this);
            // Clearing the cached drag controls makes the first mouse move of a drag look them up
            // again from the live visual tree.
            _verticalPanelControl = null;
            _headerControlList = null;
        }

        /// <summary>
        /// Searches the main window's visual tree for the first MatrixControl and, inside it, the
        /// first VirtualCanvas. If no MatrixControl is found, it returns and leaves _grid as it
        /// was.
        /// </summary>
        public void InitVirtualCanvasControl()
        {
            var control = ControlFinder.FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow).FirstOrDefault();
            if (control == null)
            {
                return;
            }

            _grid = ControlFinder.FindVisualChildren<VirtualCanvas>(control).FirstOrDefault();
        }
        #endregion

        #region EventsForView

        /// <summary>
        /// Raised after selection or State changes, so listeners can re-read the Can* properties.
        /// </summary>
        public event OnSelectedChangeDelegate OnSelectedChange;

        public event OnIsConnectingChangeDelegate OnIsConnectingChange;

        public event OnOveredChangeDelegate OnOveredChange;

        public event OnAbonentSelectedForMonitoringDelegate OnAbonentSelectedForMonitoring;

        public event OnContentUpdatedDelegate OnContentUpdated;

        /// <summary>
        /// Raises OnContentUpdated with the current ContentReal list and the arguments it was
        /// given.
        /// </summary>
        public void ContentUpdateGo(ContentUpdatedEventArgs args)
        {
            OnContentUpdated?.Invoke(
                this.ContentReal,
                args);
        }

        public event OnAllContentUpdatedDelegate OnAllContentUpdated;

        public void AllContentUpdateGo(List<IVirtualChild> shapes)
        {
            OnAllContentUpdated?.Invoke(shapes);
        }

        #endregion

        #region Events
        public delegate void OnSelectedChangeDelegate();

        public delegate void OnIsConnectingChangeDelegate(bool isConnecting = false);

        public delegate void OnOveredChangeDelegate(string info, MessageType messageType = MessageType.Info);

        public delegate void OnAbonentSelectedForMonitoringDelegate(Abonent sender);

        public delegate void OnContentUpdatedDelegate(List<IVirtualChild> contentItems, ContentUpdatedEventArgs args);

        public delegate void OnAllContentUpdatedDelegate(List<IVirtualChild> shapes);

        #endregion

        #region Logic
        /// <summary>
        /// A device counts as open as soon as any abonent header on either axis is visible. The
        /// horizontal axis is checked first, and the method returns on the first visible abonent.
        /// </summary>
        private bool GetHasOpenedDevice()
        {
            foreach (var header in HorizontalHeader)
            {
                if (header.Abonent != null && !header.IsHidden)
                {
                    return true;
                }
            }

            foreach (var header in VerticalHeader)
            {
                if (header.Abonent != null && !header.IsHidden)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens or closes a device on the sender's axis only. Opening selects the device header
        /// and reveals its abonents. Closing hides them and deselects any that were selected. Each
        /// touched header is queued for redraw, and the caller must run updateContent afterwards.
        /// </summary>
        private void openDevice(HeaderItem sender, bool selected)
        {
            sender.Selected = selected;
            bool val = !selected;

            AdminMatrixContentUpdater.AddUpdatedHeader(this, sender);

            List<HeaderItem> inList = null;
            if (sender.HeaderType == HeaderTypeValue.Horizontal)
            {
                inList = HorizontalHeader.Where(i => i.Device == sender.Device && i.Abonent != null).ToList();
            }

            if (sender.HeaderType == HeaderTypeValue.Vertical)
            {
                inList = VerticalHeader.Where(i => i.Device == sender.Device && i.Abonent != null).ToList();
            }

            if (inList != null)
            {
                foreach (var headerInd in inList)
                {
                    AdminMatrixContentUpdater.AddUpdatedHeader(this, headerInd);
                    headerInd.IsHidden = val;
                    // When the abonent is connected, RemoveSelected calls Reset, which clears the
                    // entire selection, not just this header.
                    if (val && headerInd.Selected) RemoveSelected(headerInd); 
                }
            }

            HasOpenedDevice = GetHasOpenedDevice();
        }

        /// <summary>
        /// Toggles every device on both axes and then runs a full content rebuild. The choice
        /// depends on HasOpenedDevice: collapse if anything is open, expand otherwise. Collapsing
        /// also clears the selection, which is why OnSelectedChange is raised.
        /// </summary>
        private void DoCollapse(object sender)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (HasOpenedDevice)
            {
                CollapseDevices();
                HasOpenedDevice = false;
                updateContent(true);
            }
            else
            {
                ExpandDevices();
                HasOpenedDevice = true;
                updateContent(true);
            }

            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Collapses the horizontal axis, then the vertical one. Each pass ends with its own Reset,
        /// so OnSelectedChange fires once per axis.
        /// </summary>
        public void CollapseDevices()
        {
            CollapseByDirection(HeaderTypeValue.Horizontal);
            CollapseByDirection(HeaderTypeValue.Vertical);
        }

        public void ExpandDevices()
        {
            ExpandByDirection(HeaderTypeValue.Horizontal);
            ExpandByDirection(HeaderTypeValue.Vertical);
        }

        /// <summary>
        /// Reveals every abonent header and marks every device header as open. Abonent selection is
        /// left as it was, and no redraw is queued; DoCollapse follows with a full update.
        /// </summary>
        private void ExpandByDirection(HeaderTypeValue headerType)
        {
            ObservableCollection<HeaderItem> inHeader = null;
            if (headerType == HeaderTypeValue.Horizontal)
            {
                inHeader = HorizontalHeader;
            }

            if (headerType == HeaderTypeValue.Vertical)
            {
                inHeader = VerticalHeader;
            }

            foreach (var col in inHeader)
            {
                if (col.IsAbonent)
                {
                    col.IsHidden = false;
                }
                else
                {
                    col.Selected = true;
                }
            }
        }

        /// <summary>
        /// Hides every abonent header and clears Selected on every header of the axis. Reset(false)
        /// then empties _selectedItems and returns State to Default without flushing the content.
        /// </summary>
        private void CollapseByDirection(HeaderTypeValue headerType)
        {
            ObservableCollection<HeaderItem> inHeader = null;
            if (headerType == HeaderTypeValue.Horizontal)
            {
                inHeader = HorizontalHeader;
            }

            if (headerType == HeaderTypeValue.Vertical)
            {
                inHeader = VerticalHeader;
            }

            foreach (var col in inHeader)
            {
                if (col.IsAbonent)
                {
                    col.IsHidden = true;
                }

                col.Selected = false;
            }

            Reset(false);
        }

        #endregion

        #region Header

        /// <summary>
        /// For an abonent header under the pointer, builds a status line. It holds either a
        /// no-connections message or a connection-type prefix followed by the partner names joined
        /// with ", ". A communication type outside the three cases leaves the prefix empty. Leaving
        /// a header, or hovering a device header, sends an empty string so the status is cleared.
        /// </summary>
        private void headerItem_HoverChanged(HeaderItem sender, bool isOvered)
        {
            var info = "";
            if (isOvered && sender.IsAbonent)
            {
                var capAbonent = sender.Abonent.GetFullName();
                var connection = sender.Abonent.Communication;
                if (connection == null)
                {
                    info = capAbonent + " не имеет соединений";
                }
                else
                {
                    var type = "";
                    switch (connection.CommunicationType)
                    {
                        case CommunicationType.Direct:
                            type = "с ";
                            break;
                        case CommunicationType.Multiplication:
                            type = "ГРУППА: РАЗМНОЖЕНИЕ: ";
                            break;
                        case CommunicationType.Conference:
                            type = "ГРУППА: КОНФЕРЕНЦИЯ: ";
                            break;
                    }

                    var connectedAbonents = string.Join(", ", sender.GetConnectedAbonent().Select(a => a.GetFullName()));
                    info = capAbonent + " - СОЕДИНЕНИЕ " + type + connectedAbonents;
                }
            }

            OnOveredChange?.Invoke(info);
        }

        /// <summary>
        /// A click ends any drag of this header, then toggles the device's open state on its own
        /// axis and runs a partial content update.
        /// </summary>
        private void deviceHeader_Click(HeaderItem sender)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            sender.IsDragging = false;
            openDevice(sender, !sender.Selected);
            updateContent();
        }

        /// <summary>
        /// Only vertical headers are checked, because the current order is read from
        /// VerticalHeader. Old abonent ids [a,b,c] against new [a,c,b] differ at index 1, so both
        /// axes are rebuilt. An equal sequence leaves everything as it is.
        /// </summary>
        private void deviceHeader_AbonentsSorted(HeaderItem sender, DeviceAbonentsChangedEventArgs args)
        {
            if (sender.HeaderType == HeaderTypeValue.Horizontal) return;
            var changedOrder = false;

            var newAbonentIds = sender.Device.Abonents.Select(i => i.Id).ToList();
            var oldAbonentIds = VerticalHeader
                .Where(i => i.IsAbonent && sender.Device == i.Device)
                .Select(h => h.Abonent.Id).ToList();

            if (newAbonentIds.Count == oldAbonentIds.Count)
            {
                for (int i = 0; i < newAbonentIds.Count; i++)
                {
                    if (!newAbonentIds[i].Equals(oldAbonentIds[i]))
                    {
                        changedOrder = true;
                        break;
                    }
                }
            }
            else
            {
                changedOrder = true;
            }

            if (changedOrder)
            {
                _recreateHeaders();
                AdminMatrixContentUpdater.UpdateContentCache(this);
            }
        }

        /// <summary>
        /// First refreshes the device header's HasConnected flag from its abonents. It then
        /// refreshes every content shape in the row or column of this abonent or of its device
        /// header. For a horizontal abonent at index 5 whose device header sits at index 3, shapes
        /// with IndexHorizontal 5 or 3 are recomputed. If no device header is found,
        /// deviceItemIndex stays -1.
        /// </summary>
        private void headerItem_CommunicationChange(HeaderItem headerItem)
        {
            int deviceItemIndex = -1;
            int abonentItemIndex = -1;
            var outHeader = headerItem.HeaderType == HeaderTypeValue.Horizontal ? HorizontalHeader : VerticalHeader;
            var deviceItem = outHeader.Where(i => !i.IsAbonent && i.Device == headerItem.Device)
                .FirstOrDefault();
            if (deviceItem != null)
            {
                deviceItem.HasConnected = deviceItem.Device.Abonents.Where(n => n.HasConnection).Any();
                deviceItemIndex = headerItem.HeaderType == HeaderTypeValue.Horizontal
                    ? HorizontalHeader.IndexOf(deviceItem)
                    : VerticalHeader.IndexOf(deviceItem);
            }

            List<IVirtualChild> existsContentItemList = new List<IVirtualChild>();
            if (headerItem.HeaderType == HeaderTypeValue.Horizontal)
            {
                abonentItemIndex = HorizontalHeader.IndexOf(headerItem);

                existsContentItemList = ContentReal.Where(i =>
                    (i as MatrixShape).ContentItem.IndexHorizontal == abonentItemIndex ||
                    (i as MatrixShape).ContentItem.IndexHorizontal == deviceItemIndex).ToList();
            }
            else
            {
                abonentItemIndex = VerticalHeader.IndexOf(headerItem);

                existsContentItemList = ContentReal.Where(i =>
                    (i as MatrixShape).ContentItem.IndexVertical == abonentItemIndex ||
                    (i as MatrixShape).ContentItem.IndexVertical == deviceItemIndex).ToList();
            }

            foreach (var item in existsContentItemList)
            {
                AdminMatrixContentUpdater.UpdateContentItem(this, (item as MatrixShape).ContentItem, false);
                (item as MatrixShape).UpdateVisual();
            }
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// The switch runs on the current State. IsConnecting ignores clicks while a group command
        /// is pending. SelectingMain makes a selected abonent the main one and sends the group
        /// command. SelectingForMonitoring passes the abonent on. Default toggles the abonent's
        /// selection and flushes the content.
        /// </summary>
        private async void abonentHeader_Click(HeaderItem sender)
        {
            sender.IsDragging = false;
            switch ( State )
            {
                case AdminMatrixState.IsConnecting: return;
                case AdminMatrixState.SelectingMain:
                    if ( sender.IsAbonent && sender.Selected )
                    {
                        // State is switched before the await, so a second click during the command
                        // hits the IsConnecting branch. ConnectAsGroup resets State to Default in
                        // its finally block before OnIsConnectingChange is raised with its default
                        // of false.
                        State = AdminMatrixState.IsConnecting;
                        await ConnectAsGroup(sender);
                        OnIsConnectingChange?.Invoke();
                    }

                    break;

                case AdminMatrixState.SelectingForMonitoring:
                    OnAbonentSelectedForMonitoring?.Invoke(sender.Abonent);
                    break;

                case AdminMatrixState.Default:
                default:
                    if ( !sender.Selected )
                    {
                        AddSelected(sender);
                    }
                    else
                    {
                        RemoveSelected(sender);
                    }

                    AdminMatrixContentUpdater.UpdateExistsContent(this);
                    OnSelectedChange?.Invoke();
                    break;
            }
        }

        #endregion

        #region Content

        /// <summary>
        /// Handles a click on the cell where a vertical and a horizontal header cross. For two
        /// abonents, the diagonal cell of an abonent with itself is ignored. A connected pair
        /// selects or drops its whole group. Two unconnected abonents are selected or deselected
        /// together. If only one of them is connected, nothing changes. Any cell involving a device
        /// header opens or closes devices instead.
        /// </summary>
        public void contentItem_Click(ContentItem sender)
        {
            var vertical = sender.VerticalHeaderItem;
            var horizontal = sender.HorizontalHeaderItem;
            if (vertical.IsAbonent && horizontal.IsAbonent)
            {
                if (vertical.Abonent == horizontal.Abonent)
                {
                    return;
                }

                if (vertical.IsConnected(horizontal))
                {
                    if (!vertical.Selected || !horizontal.Selected)
                    {
                        AddSelected(horizontal);
                    }
                    else if (vertical.Selected && horizontal.Selected)
                    {
                        RemoveSelected(horizontal);
                    }
                }
                else if (!vertical.HasConnected && !horizontal.HasConnected)
                {
                    if (!vertical.Selected || !horizontal.Selected)
                    {
                        AddSelected(horizontal);
                        AddSelected(vertical);
                    }
                    else if (vertical.Selected && horizontal.Selected)
                    {
                        RemoveSelected(horizontal);
                        RemoveSelected(vertical);
                    }
                }

                AdminMatrixContentUpdater.UpdateExistsContent(this);
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (!vertical.IsAbonent && !horizontal.IsAbonent)
                {
                    // Both devices closed or only one open gives true, which opens both. Both
                    // already open gives false, which closes both.
                    bool val = !(vertical.Selected && horizontal.Selected) ? true : false;
                    openDevice(vertical, val);
                    openDevice(horizontal, val);
                }
                else
                {
                    if (!vertical.IsAbonent)
                    {
                        openDevice(vertical, !vertical.Selected);
                    }

                    if (!horizontal.IsAbonent)
                    {
                        openDevice(horizontal, !horizontal.Selected);
                    }
                }
                
                updateContent();
            }

            OnSelectedChange?.Invoke();
        }

        #endregion

        #region Drag & drop

        /// <summary>
        /// Static, so code outside this instance, such as the drag preview, can see which header is
        /// being dragged. Cleared at the start of every drop.
        /// </summary>
        public static HeaderItem DraggingItem;
        private HeaderItem _dragHeaderItem;
        private HeaderItem _targetHeaderItem;
        /// <summary>
        /// The time of the last auto-scroll step, used to allow at most one scroll every 200 ms
        /// while dragging.
        /// </summary>
        private DateTime _cursorMoveTime;
        /// <summary>
        /// Visible vertical header controls, captured on the first mouse move of a drag and cleared
        /// on drop. Hit-testing during the drag therefore uses the controls realized when the drag
        /// started.
        /// </summary>
        private List<HeaderBorderControl> _headerControlList;
        private VirtualizingStackPanel _verticalPanelControl = null;
        private double _currentWidthVerticalHeaders = 0;
        private ScrollViewer _verticalScroll = null;

        /// <summary>
        /// Applies a drop to both axes locally. The horizontal counterparts are found by abonent or
        /// device identity, and First throws if none exists. The dragged block is an abonent alone,
        /// or a device with all its abonents. It is removed and then inserted right after the
        /// target.
        /// </summary>
        private void rearrangeHeaderItems(HeaderItem dragHeaderItem, HeaderItem targetHeaderItem)
        {
            var dragHorizontalHeaderItem = HorizontalHeader.Where(i => dragHeaderItem.IsAbonent && i.IsAbonent && i.Abonent == dragHeaderItem.Abonent ||
                                                                       !dragHeaderItem.IsAbonent && !i.IsAbonent && i.Device == dragHeaderItem.Device).First();
            var targetHorizontalHeaderItem = HorizontalHeader.Where(i => targetHeaderItem.IsAbonent && i.IsAbonent && i.Abonent == targetHeaderItem.Abonent ||
                                                                         !targetHeaderItem.IsAbonent && !i.IsAbonent && i.Device == targetHeaderItem.Device).First();
            var moveDraggedItems = new Action<ObservableCollection<HeaderItem>, HeaderItem, HeaderItem>((headerItems, dragItem, targetItem) =>
            {
                List<HeaderItem> dragItems = new List<HeaderItem>();
                List<int> indexInHeaderItems = new List<int>();
                int _targetItemIndex = -1;
                if (dragItem.IsAbonent)
                {
                    dragItems.Add(dragItem);
                    headerItems.Remove(dragItem);
                }
                else
                {
                    for (int i = 0; i < headerItems.Count; i++)
                    {
                        var item = headerItems[i];
                        if (item.Device == dragItem.Device)
                        {
                            dragItems.Add(item);
                            indexInHeaderItems.Add(i);
                        }
                    }

                    foreach (var item in dragItems)
                    {
                        headerItems.Remove(item);
                    }
                }

                // For a device drag, the target index ends on the last header of the target
                // device: its last abonent, or its own header if it has none. Dragging A onto B in
                // [A,a1,B,b1,b2,C] removes A and a1, giving [B,b1,b2,C] with target index 2.
                // Inserting at 3 and 4 then gives [B,b1,b2,A,a1,C].
                if (dragItem.IsAbonent)
                {
                    _targetItemIndex = headerItems.IndexOf(targetItem);
                }
                else
                {
                    for (int i = 0; i < headerItems.Count; i++)
                    {
                        var item = headerItems[i];
                        if ((item.IsAbonent || _targetItemIndex == -1) && item.Device == targetItem.Device)
                        {
                            _targetItemIndex = i;
                        }
                    }
                }

                // When the target is the last item, the block is appended, because inserting at
                // Count would have the same effect.
                if (_targetItemIndex == headerItems.Count - 1)
                {
                    foreach (var header in dragItems)
                    {
                        headerItems.Add(header);
                    }
                } else if (_targetItemIndex != -1)
                {
                    for (int i = 0; i < dragItems.Count; i++)
                    {
                        var ind = i + _targetItemIndex + 1;
                        headerItems.Insert(ind, dragItems[i]);
                    }
                }
            });
            moveDraggedItems(VerticalHeader, dragHeaderItem, targetHeaderItem);
            moveDraggedItems(HorizontalHeader, dragHorizontalHeaderItem, targetHorizontalHeaderItem);
            AdminMatrixContentUpdater.UpdateContentCache(this);
        }

        /// <summary>
        /// Acts only when a vertical header was dropped on a different target. The local reorder
        /// runs first, then the matching order command is sent, with the dragged item taking the
        /// target's OrderNumber plus one: a target at 4 gives 5. On any failure, both axes are
        /// rebuilt from the store, which undoes the local move, and a message is shown; unexpected
        /// errors are also logged. Drag flags and cached controls are cleared whatever the outcome.
        /// </summary>
        private async void headerItem_Drop()
        {
            DraggingItem = null;
            if (_dragHeaderItem != null && _targetHeaderItem != null && _dragHeaderItem != _targetHeaderItem
                && _dragHeaderItem.HeaderType == HeaderTypeValue.Vertical)
            {
                rearrangeHeaderItems(_dragHeaderItem, _targetHeaderItem);
                try
                {
                    if (!_dragHeaderItem.IsAbonent)
                    {
                        var orderNumber = _targetHeaderItem.Device.OrderNumber + 1;
                        var cmd = new ChangeDeviceOrderNumberCommand()
                        {
                            Id = _dragHeaderItem.Device.Id,
                            OrderNumber = orderNumber
                        };
                        await _mediatr.Send(cmd);
                    }
                    else
                    {
                        var orderNumber = _targetHeaderItem.Abonent.OrderNumber + 1;
                        var cmd = new ChangeAbonentOrderNumberCommand()
                        {
                            Id = _dragHeaderItem.Abonent.Id,
                            OrderNumber = orderNumber
                        };
                        await _mediatr.Send(cmd);
                    }
                }
                catch (ValidationException valEx)
                {
                    _recreateHeaders();
                    AdminMatrixContentUpdater.UpdateContentCache(this);
                    MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (BusinessLogicException blEx)
                {
                    _recreateHeaders();
                    AdminMatrixContentUpdater.UpdateContentCache(this);
                    MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Exception ex)
                {
                    _recreateHeaders();
                    AdminMatrixContentUpdater.UpdateContentCache(this);
                    _logger.LogError(ex, "Error execute command");
                    MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            if (_dragHeaderItem != null)
            {
                _dragHeaderItem.IsDragging = false;
                _dragHeaderItem = null;
            }

            if (_targetHeaderItem != null)
            {
                _targetHeaderItem.CanBeAccept = false;
                _targetHeaderItem = null;
            }
 
            _headerControlList = null;
            _verticalPanelControl = null;
        }

        /// <summary>
        /// Each drag gets a new preview, and the previously dragged header loses its dragging flag.
        /// The preview sits 20 px to the right of the cursor and 20 px below the height of the
        /// horizontal header scroll viewer: a height of 120 gives a vertical offset of 140. The
        /// lookup result is used directly, so that viewer must be present in the main window.
        /// </summary>
        private void headerItem_Drag(HeaderItem sender)
        {
            DragDrop.DragDrop.DefaultDragDropPreviewControl = new VerticalHeaderDragPreview(this);
            if (_dragHeaderItem != null)
            {
                _dragHeaderItem.IsDragging = false;
            }

            _dragHeaderItem = sender;
            sender.IsDragging = true;
            DraggingItem = _dragHeaderItem;

            DragDrop.DragDrop.CursorOffsetX = 20;
            DragDrop.DragDrop.CursorOffsetY = (int) ControlFinder.FindVisualChild<ScrollViewer>(System.Windows.Application.Current.MainWindow, "HeaderHorizontalScroll").ActualHeight + 20;
        }


        /// <summary>
        /// Caches the controls used for hit-testing and scrolling during a drag. The header list is
        /// filtered to visible controls, so only realized, shown headers can become targets. If no
        /// MatrixControl is found, everything stays null, and the mouse-move handler stops there.
        /// </summary>
        private void InitMatrixItemsControlList()
        {
            var matrixControl = ControlFinder.FindVisualChildren<MatrixControl>(System.Windows.Application.Current.MainWindow).FirstOrDefault();
            if (matrixControl == null)
            {
                return;
            }

            var gridControl = ControlFinder.FindVisualChildren<Grid>(matrixControl).FirstOrDefault();
            _currentWidthVerticalHeaders = gridControl.ColumnDefinitions[0].ActualWidth;
            _verticalPanelControl = ControlFinder.FindVisualChild<VirtualizingStackPanel>(matrixControl, "VerticalHeaderPanel");
            _verticalScroll = ControlFinder.FindVisualChild<ScrollViewer>(matrixControl, "HeaderVerticalScroll");
            _headerControlList = ControlFinder.FindVisualChildren<HeaderBorderControl>(_verticalPanelControl)
                .Where(i => i.IsVisible).ToList();
        }

        /// <summary>
        /// On each preview mouse move, the pointer position relative to the vertical scroll viewer
        /// is tested against every cached header control. A valid target is a device dropped on a
        /// device, or an abonent dropped on an abonent of the same device. A valid target is marked
        /// with CanBeAccept; an invalid one, or no header under the pointer, shows the No cursor.
        /// The list is then scrolled when the pointer nears an edge.
        /// </summary>
        private void DragDrop_OnPreviewMouseMoved(DragDrop.DragDrop dragDrop)
        {
            if (_dragHeaderItem == null)
            {
                return;
            }

            if (_verticalPanelControl == null)
            {
                InitMatrixItemsControlList();
            }

            if (_verticalPanelControl == null)
            {
                return;
            }

            var position = Mouse.GetPosition(_verticalScroll);

            if (_dragHeaderItem.HeaderType == HeaderTypeValue.Vertical)
            {
                var headers = _headerControlList;
                if (headers != null)
                {
                    bool _isFind = false;
                    bool _isFindAny = false;
                    _targetHeaderItem = null;
                    foreach (var headerBorderControl in headers)
                    {
                        if (!(headerBorderControl.DataContext is HeaderItem headerItem)) continue;
                        var index = VerticalHeader.IndexOf(headerItem);
                        var point = headerBorderControl.TransformToAncestor(_verticalScroll)
                            .Transform(new Point(0, 0));
                        var itemIndex = VerticalHeader.IndexOf(headerItem);
                        var _actualWidth = point.X + headerBorderControl.ActualWidth;
                        var _actualHeight = point.Y + headerBorderControl.ActualHeight;
                        // The bounds are strict, so a pointer exactly on a header's edge counts as
                        // outside it.
                        if (position.X > point.X && position.X < _actualWidth &&
                            position.Y > point.Y && position.Y < _actualHeight
                            && !_isFind)
                        {
                            _isFindAny = true;
                            if (!_dragHeaderItem.IsAbonent && !headerItem.IsAbonent ||
                                _dragHeaderItem.IsAbonent && headerItem.IsAbonent &&
                                _dragHeaderItem.Device == headerItem.Device)
                            {
                                _targetHeaderItem = VerticalHeader[index];
                                VerticalHeader[index].CanBeAccept = true;
                            }
                            else
                            {
                                VerticalHeader[index].CanBeAccept = false;
                                Mouse.OverrideCursor = Cursors.No;
                            }
                        }
                        else
                        {
                            VerticalHeader[index].CanBeAccept = false;
                        }
                    }

                    if (!_isFindAny)
                    {
                        Mouse.OverrideCursor = Cursors.No;
                        if (_targetHeaderItem != null)
                        {
                            _targetHeaderItem.CanBeAccept = false;
                            _targetHeaderItem = null;
                        }
                        
                    }
                }

                //прокрутка при достижении нижнего и верхнего краёв
                var verticalScroll = this._verticalScroll;
                // Scrolls by one abonent row plus one device row. With an offset of 30 and a step
                // of 50, scrolling up gives -20, so ScrollToTop runs instead. A computed offset of
                // exactly 0 means no scroll at all.
                double byOffset = verticalScroll == null ? 0 : verticalScroll.VerticalOffset;
                double offsetView = this._verticalScroll.ViewportHeight;
                int offsetMove = Dimensions.ItemSize + Dimensions.ItemDeviceSize;
                double newOffset = 0;
                if (position.Y + DragDrop.DragDrop.CursorOffsetY >= offsetView)
                {
                    //прокрутка вниз
                    newOffset = byOffset + offsetMove;
                }

                if (position.Y - DragDrop.DragDrop.CursorOffsetY < 0 && verticalScroll != null)
                {    //прокрутка вверх
                    newOffset = byOffset - offsetMove;
                }
                if (verticalScroll != null && newOffset != 0)
                {
                    // Throttling to one step every 200 ms keeps each mouse move near an edge from
                    // jumping the list by many rows.
                    if (DateTime.Now.Subtract(_cursorMoveTime).TotalMilliseconds > 200)
                    {
                        _cursorMoveTime = DateTime.Now;
                        if (newOffset < 0)
                        {
                            verticalScroll.ScrollToTop();
                        }
                        else
                        {
                            verticalScroll.ScrollToVerticalOffset(newOffset);
                        }
                    }
                }
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// True only for exactly two distinct abonents, neither of them connected. One abonent
        /// selected on both axes counts once.
        /// </summary>
        public bool CanConnect
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count == 2)
                {
                    if (outAbonents.All(a => !a.HasConnection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True for more than two distinct abonents, none connected. CanCreateConference below
        /// applies the same test.
        /// </summary>
        public bool CanCreateGroup
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count > 2)
                {
                    if (outAbonents.All(a => !a.HasConnection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool CanCreateConference
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count > 2)
                {
                    if (outAbonents.All(a => !a.HasConnection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True when every distinct selected abonent is connected, all of them belong to the first
        /// one's communication, and that communication is not blocked. CanLock applies the same
        /// rule, and CanUnlock differs only in requiring a blocked communication.
        /// </summary>
        public bool CanDisconnect
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count > 0)
                {
                    if (outAbonents.All(a => a.HasConnection))
                    {
                        var communication = outAbonents.FirstOrDefault()?.Communication;
                        if (communication != null
                            && outAbonents.Except(communication.Abonents).Count() == 0
                            && !communication.IsBlocked)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public bool CanLock
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count > 0)
                {
                    if (outAbonents.All(a => a.HasConnection))
                    {
                        var communication = outAbonents.FirstOrDefault()?.Communication;
                        if (communication != null
                            && outAbonents.Except(communication.Abonents).Count() == 0
                            && !communication.IsBlocked)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public bool CanUnlock
        {
            get
            {
                var outAbonents = _selectedItems?
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent)
                    .Distinct()
                    .ToList();
                if (outAbonents != null && outAbonents.Count > 0)
                {
                    if (outAbonents.All(a => a.HasConnection))
                    {
                        var communication = outAbonents.FirstOrDefault()?.Communication;
                        if (communication != null
                            && outAbonents.Except(communication.Abonents).Count() == 0
                            && communication.IsBlocked)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Reset is offered while a special mode is active or anything is selected.
        /// </summary>
        public bool CanReset
        {
            get
            {
                if (State != AdminMatrixState.Default || (_selectedItems != null && _selectedItems.Count > 0))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Takes the first two distinct selected abonent ids, so it relies on CanConnect having
        /// allowed the call. A validation failure shows its first message, a business-rule failure
        /// shows its message, and any other error is logged and shown as a generic message.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                var abonentIds = _selectedItems
                    .Where(i => i.IsAbonent)
                    .Select(i => i.Abonent.Id)
                    .Distinct()
                    .ToList();
                var cmd = new Connect2AbonentsCommand()
                {
                    IdAbonent1 = abonentIds[0],
                    IdAbonent2 = abonentIds[1]
                };
                await _mediatr.Send(cmd);
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error create connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Sends every distinct selected abonent id, the main one included, together with the main
        /// abonent's id. The header is marked as main only after the command succeeds. State
        /// returns to Default in every case through finally.
        /// </summary>
        public async Task ConnectAsGroup(HeaderItem mainHeader)
        {
            try
            {
                var selectedAbonentHeaders = _selectedItems.Where(i => i.IsAbonent);
                Abonent mainAbonent = mainHeader.Abonent;
                List<string> abonentIds = selectedAbonentHeaders.Select(i => i.Abonent.Id).Distinct().ToList();
                var cmd = new ConnectAsGroupWithMainAbonentCommand()
                {
                    AbonentIds = abonentIds,
                    MainAbonentId = mainAbonent.Id
                };
                await _mediatr.Send(cmd);
                mainHeader.IsMain = true;
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error create group connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                State = AdminMatrixState.Default;
            }
        }

        /// <summary>
        /// Sends every distinct selected abonent id as one conference, with the same error handling
        /// as Connect.
        /// </summary>
        public async Task ConnectAsConference()
        {
            try
            {
                var selectedAbonentHeaders = _selectedItems.Where(i => i.IsAbonent);
                List<string> abonentIds = selectedAbonentHeaders.Select(i => i.Abonent.Id).Distinct().ToList();
                var cmd = new ConnectAsConferenceCommand()
                {
                    AbonentIds = abonentIds,
                };
                await _mediatr.Send(cmd);
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error create conference connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Uses the communication of the first connected abonent in selection order. CanDisconnect
        /// ensures every selected abonent shares that communication.
        /// </summary>
        public async Task Disconnect()
        {
            try
            {
                var communicationId = _selectedItems.Where(i => i.IsAbonent && i.Abonent.HasConnection)
                    .FirstOrDefault()
                    ?.Abonent
                    ?.Communication?.Id;
                var cmd = new DisconnectCommand()
                {
                    CommunicationId = communicationId
                };
                await _mediatr.Send(cmd);
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disconnect command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Chooses unlock or lock from the communication's current IsBlocked flag. It expects a
        /// selected connected abonent; without one, the null communication throws when read, and
        /// the general catch logs and reports it.
        /// </summary>
        public async Task LockConnection()
        {
            try
            {
                IRequest cmd;
                var communication = _selectedItems.Where(i => i.IsAbonent && i.Abonent.HasConnection)
                    .FirstOrDefault()
                    ?.Abonent
                    ?.Communication;

                if (communication.IsBlocked)
                {
                    cmd = new UnlockConnectionCommand()
                    {
                        CommunicationId = communication.Id
                    };
                }
                else
                {
                    cmd = new LockConnectionCommand()
                    {
                        CommunicationId = communication.Id
                    };
                }
                await _mediatr.Send(cmd);
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error lock connection command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Enters the main-abonent selection mode. The next click on an already selected abonent
        /// header picks the main abonent and sends the group command.
        /// </summary>
        public void CreateGroup()
        {
            State = AdminMatrixState.SelectingMain;
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Clears Selected on every listed header and queues each for redraw, then empties the list
        /// and returns State to Default. Device open state and hidden abonents are left untouched.
        /// The content is flushed only when updatedContent is true, while OnSelectedChange is
        /// always raised.
        /// </summary>
        public void Reset(bool updatedContent = false)
        {
            if (_selectedItems != null)
            {
                foreach (var item in _selectedItems)
                {
                    item.Selected = false;
                    AdminMatrixContentUpdater.AddUpdatedHeader(this, item);
                }
            }

            _selectedItems.Clear();
            State = AdminMatrixState.Default;
            if (updatedContent)
            {
                AdminMatrixContentUpdater.UpdateExistsContent(this);
            }
            OnSelectedChange?.Invoke();
        }

        /// <summary>
        /// Runs the given action with the same error mapping as the command methods: the first
        /// validation message, the business-rule message, or a logged generic message.
        /// </summary>
        private async Task ExecuteCommand(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (ValidationException valEx)
            {
                MessageBox.Show(valEx.Errors.FirstOrDefault()?.ErrorMessage, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (BusinessLogicException blEx)
            {
                MessageBox.Show(blEx.Message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error execute command");
                MessageBox.Show("Извините, непредвиденная ошибка! Повторите попытку позднее.", SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        /// <summary>
        /// Detaches the store, drag-drop and header handlers added in the constructor and
        /// _setEventsForHeader. It then empties both axes and refreshes the content cache to match
        /// the empty header lists.
        /// </summary>
        public void Close()
        {
            _store.Devices.Changed.Event -= _changedDeviceList;
            _store.Devices.ChangedFullList.Event -= _changedDeviceList;

            DragDrop.DragDrop.OnPreviewMouseMoveDone -= DragDrop_OnPreviewMouseMoved;

            var unbindHeaderEvents = new Action<ObservableCollection<HeaderItem>>((headers) =>
            {
                foreach (var header in headers)
                {
                    header.UnBindEvents();
                    if (!header.IsAbonent)
                    {
                        header.OnClicked -= deviceHeader_Click;
                        header.OnChangedAbonentsOrder -= deviceHeader_AbonentsSorted;
                    }
                    else
                    {
                        header.OnClicked -= abonentHeader_Click;
                        header.OnHoverChanged -= headerItem_HoverChanged;
                        header.OnCommunicationChange -= headerItem_CommunicationChange;
                    }
                    header.OnDropped -= headerItem_Drop;
                    header.OnDragged -= headerItem_Drag;
                }
            });
            unbindHeaderEvents(VerticalHeader);
            unbindHeaderEvents(HorizontalHeader);

            VerticalHeader.Clear();
            HorizontalHeader.Clear();

            AdminMatrixContentUpdater.UpdateContentCache(this);
        }
    }
}
