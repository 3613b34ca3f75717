/*
 * Receives signal-level datagrams on the configured address, parses each with
 * BinarySignalDataParser and raises OnDeviceDataRecieved once per device record. Start creates the
 * token source and the socket, then runs the receive loop on the thread pool. Stop and Dispose
 * cancel the token and close the socket, which ends a pending ReceiveAsync with
 * ObjectDisposedException so the loop exits. A non-null _cts marks a running listener, and after
 * Stop the same instance can be started again. Parse errors and exceptions from handlers are
 * logged and the loop moves on to the next datagram.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;
using System.Net;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using NorraTo.Application.Infrastructure.AbonentSignalLevelsListener;

namespace NorraTo.Application.Infrastructure.AbonentSignalLevelsListener
{
    /// <summary>
    /// Класс принимающий сообщения с устройств с уровнями сигнала и отдающий их тому, кто захочет
    /// </summary>
    internal class UdpSignalLevelListener : ISignalLevelListener, IDisposable
    {
        private readonly string _ip_addr;
        private readonly int _port;
        private readonly ILogger _logger;
        private UdpClient _listener;
        /// <summary>
        /// Non-null only between Start and Stop; Start and Stop use it as the running flag.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Built once from settings on the first Start and reused on later restarts.
        /// </summary>
        private IPEndPoint _localEndPoint;

        /// <summary>
        /// Raised from the background loop, not the thread that called Start.
        /// </summary>
        public event EventHandler<DeviceSignalDataReceivedEventArgs> OnDeviceDataRecieved;

        public UdpSignalLevelListener(ILogger<UdpSignalLevelListener> logger, SignalMonitoringSettings settings)
        {
            _ip_addr = settings.IpAddr;
            _port = settings.Port;
            _logger = logger;
        }

        public System.Net.IPEndPoint Start()
        {
            // A second Start without Stop is refused instead of binding the port twice.
            if (_cts != null)
            {
                throw new InvalidOperationException("dev. Запрошен запуск прослушивания, но оно уже и так идет");
            }

            // Only a warning: while nobody is subscribed, received data is parsed and dropped.
            if (OnDeviceDataRecieved == null)
            {
                _logger.LogWarning("Запущено прослушивание сообщений о новых уровнях сигнала устройства, но нет подписчика на событие получения данных");
            }

            _cts = new CancellationTokenSource();
            var localEP = GetLocalEndPoint();
            _listener = new UdpClient(localEP);
            // Returns the bound endpoint at once, without waiting for any datagram.
            Task.Run(() => ProcessUdpMessages(_cts.Token), _cts.Token);
            return localEP;
        }

        public void Stop()
        {
            if (_cts == null)
            {
                _logger.LogDebug("Запрошена остановка прослушивания, но оно и не ведется, так что пропускаем запрос");
                return;
            }
            // Dispose nulls the token source and socket, so a later Start builds fresh ones.
            Dispose();
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _cts = null;
            // Closing the socket is what unblocks ReceiveAsync; cancelling the token alone does
            // not.
            _listener?.Close();
            _listener?.Dispose();
            _listener = null;
        }

        private IPEndPoint GetLocalEndPoint()
        {
            if (_localEndPoint == null)
            {
                _localEndPoint = new IPEndPoint(IPAddress.Parse(_ip_addr), _port);
            }
            
            return _localEndPoint;
        }

        /// <summary>
        /// Возвращает внешний IP адрес хост-машины. 
        /// </summary>
        public static IPAddress GetHostExternalIp()
        {
            // Picks the first interface that is Up and whose description has neither "virtual" nor
            // "pseudo" (any case), then its first non-loopback IPv4 address, in the order the
            // interfaces are enumerated; throws if none match.
            foreach (var @interface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var properties = @interface.GetIPProperties();
                if (@interface.OperationalStatus == OperationalStatus.Up
                   && @interface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                   && @interface.Description.IndexOf("pseudo", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    foreach (var unicastAddress in properties.UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork
                           && !IPAddress.IsLoopback(unicastAddress.Address))
                        {
                            return unicastAddress.Address;
                        }
                    }
                }
            }
            throw new Exception("Не удалось найти не-виртуальный внешний адрес данного устройства");
        }

        private async Task ProcessUdpMessages(CancellationToken stopToken)
        {
            var dataParser = new BinarySignalDataParser();

            // The token is checked only between datagrams, so a waiting receive is ended by
            // closing the socket.
            while (!stopToken.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult udpResult;
                    try
                    {
                        udpResult = await _listener.ReceiveAsync();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The socket was closed by Stop or Dispose, so the loop ends quietly.
                        break; // клиент закрыт, больше ничего не получишь
                    }
                    
                    // A malformed datagram raises FormatException here and produces no events,
                    // even for devices that parsed before the bad part.
                    var devDataList = dataParser.Parse(udpResult.Buffer);
                    foreach(var devData in devDataList)
                    {
                        // Handlers run synchronously, so a slow handler delays receiving the next
                        // datagram.
                        OnDeviceDataRecieved?.Invoke(this, new DeviceSignalDataReceivedEventArgs(devData));
                    }    
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Ошибка при обработке UDP сообщения о сигналах: {0}", e.Message);
                }
            }
        }
    }
}
