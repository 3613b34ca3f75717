using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Infrastructure.AbonentSignalLevelsListener;
using NorraTo.Application.Store;

namespace NorraTo.Application.Infrastructure.AbonentSignalLevelsListener
{
    /// <summary>
    /// "Слушает" по UDP мы тут на самом деле и не слушаем, мы тут генерируем
    /// </summary>
    internal class FakeSignalLevelListener : ISignalLevelListener, IDisposable
    {
        private Random _rnd = Random.Shared;
        private readonly string _ip_addr;
        private readonly int _port;
        private readonly ILogger _logger;
        private CancellationTokenSource _cts;

        private System.Threading.Timer _timer;

        public event EventHandler<DeviceSignalDataReceivedEventArgs> OnDeviceDataRecieved;

        private readonly DomainStore _store;

        // вероятность выбрать устройство для работы, все абоненты получают данные, либо никакие
        private const double PROB_TAKE_DEVICE = 0.3;
        // вероятность того, что порт попадет в обработку
        private const double PROB_TAKE_PORT = 0.7;
        // вероятность того, что уровень сигнала будет высоким
        private const double PROB_HIGH_SIGNAL = 0.3;

        /// <summary>
        /// Random.Next excludes its upper bound, so high levels fall in -300..14 and low levels in
        /// -36..7. Of the 315 high values, the 201 from -300 to -100 are turned into null below, so
        /// about 64% of high readings come out missing.
        /// </summary>
        private const int MIN_LEVEL_HI = -300;
        private const int MAX_LEVEL_HI = 15;
        private const int MIN_LEVEL_LOW = -36;
        private const int MAX_LEVEL_LOW = 8;

        public FakeSignalLevelListener(ILogger<FakeSignalLevelListener> logger, SignalMonitoringSettings settings, DomainStore store)
        {
            _ip_addr = settings.IpAddr;
            _port = settings.Port;
            _logger = logger;

            // The timer starts on construction, ticks at once and then every 50 ms until Dispose.
            // Start and Stop never touch it. Ticks run on thread-pool threads and can overlap when
            // one lasts longer than 50 ms.
            _timer = new Timer(GenerateSignals, null, 0, 50);

            _store = store;
        }

        public System.Net.IPEndPoint Start()
        {
            // This only builds the endpoint from settings. IPAddress.Parse throws FormatException
            // on an invalid address.
            return new System.Net.IPEndPoint(System.Net.IPAddress.Parse(_ip_addr), _port);
        }

        public void Stop()
        {
            if (_cts == null)
            {
                _logger.LogDebug("Запрошена остановка прослушивания, но оно и не ведется, так что пропускаем запрос");
                return;
            }
            _cts.Cancel();
            _cts = null;
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _cts = null;
            _timer?.Dispose();
        }

        /// <summary>
        /// Рандомно создает уведомление об уровне и отдает в обработчик события 
        /// </summary>
        /// <param name="state"></param>
        private void GenerateSignals(object state)
        {
            // события получения данных нет, можно не тратить ресурсы
            if (OnDeviceDataRecieved == null)
            {
                return;
            }

            foreach (var d in _store.Devices)
            {
                // не все устройства в разработке
                if (_rnd.NextDouble() <= PROB_TAKE_DEVICE)
                {
                    var ds = new DeviceSignalData(d.Id);
                    foreach (var a in d.Abonents)
                    {
                        // не все порты монитотрятся
                        if (_rnd.NextDouble() <= PROB_TAKE_PORT)
                        {
                            double? l1, l2;
                            // типа разные уровни - низкие и высокие
                            if (_rnd.NextDouble() <= PROB_HIGH_SIGNAL)
                            {
                                l1 = _rnd.Next(MIN_LEVEL_HI, MAX_LEVEL_HI);
                                l2 = _rnd.Next(MIN_LEVEL_HI, MAX_LEVEL_HI);
                            }
                            else
                            {
                                l1 = _rnd.Next(MIN_LEVEL_LOW, MAX_LEVEL_LOW);
                                l2 = _rnd.Next(MIN_LEVEL_LOW, MAX_LEVEL_LOW);
                            }
                            // Only the high range reaches -100, so low-range readings are never
                            // null.
                            if (l1 <= -100)
                            {
                                // типа что то тут побалуем, чтобы была погрешность генерации
                                l1 = null;
                            }
                            if (l2 <= -100)
                            {
                                l2 = null;
                            }

                            ds.SetPortSignal(a.Port, new DeviceSignalData.PortSignal(l1, l2));
                        }
                    }
                    // A device whose ports were all skipped raises no event.
                    if (ds.PortSignals.Count > 0)
                    {
                        OnDeviceDataRecieved?.Invoke(this, new DeviceSignalDataReceivedEventArgs(ds));
                    }
                }
            }
        }

    }
}
