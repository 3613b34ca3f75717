/*
 * Runs signal-level monitoring: it starts a local listener, asks the synapse service to send
 * abonent signal data to that listener's address and port, and starts a timer that fades levels at
 * a fixed rate. Each received packet goes to the updater, and each timer tick calls Update. A
 * non-null _listenerEndPoint marks the running state, and StopMonitoring and Dispose act only
 * while it is set.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using NorraTo.Application.Services.SynapseService;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class AbonentSignalMonitoringService : IDisposable
	{
		private readonly ISynapseService _synapseService;
		private readonly ILogger<AbonentSignalMonitoringService> _logger;
		private readonly ISignalLevelListener _signalLevelListener;
		private readonly SignalMonitoringSettings _settings;
		private readonly ISignalLevelsUpdater _signalLevelsUpdater;
		private Timer _updateTimer;
		private IPEndPoint _listenerEndPoint;

		public AbonentSignalMonitoringService(
			ILogger<AbonentSignalMonitoringService> logger,
			ISynapseService synapseService,
			SignalMonitoringSettings settings,
			ISignalLevelListener signalLevelListener,
			ISignalLevelsUpdater signalLevelsUpdater)
		{
			_synapseService = synapseService;
			_logger = logger;
			_signalLevelListener = signalLevelListener;
			_settings = settings;
			_signalLevelsUpdater = signalLevelsUpdater;
			
		}

		public async Task StartMonitoring()
		{
			// Subscribing before Start ensures data arriving right after the listener opens is not
			// missed.
			_signalLevelListener.OnDeviceDataRecieved += OnDeviceDataRecieved;
			_listenerEndPoint = _signalLevelListener.Start();
			await _synapseService.StartAbonentSignalMonitoring(_listenerEndPoint.Address.ToString(), _listenerEndPoint.Port);
			// Period in milliseconds from updates per second; for example, UpdateFrequence 4 gives
			// 250 ms, used as both the first delay and the interval.
			var timerPeriod = (int)(1000d / _settings.UpdateFrequence);
			_updateTimer = new Timer(OnUpdateTimerElapsed, null, timerPeriod, timerPeriod);
		}

		public async Task StopMonitoring()
		{
			if (_listenerEndPoint == null)
			{
				_logger.LogWarning("Запрошена остановка прослушивания сообщений о сигналах, но она и не был запущена");
			}
			else
			{
				await StopAndCleanup();
			}
		}

		public void Dispose()
		{
			if (_listenerEndPoint != null)
			{
				StopAndCleanup().GetAwaiter().GetResult();
			}
		}

		void OnDeviceDataRecieved(object sender, DeviceSignalDataReceivedEventArgs args)
		{
			try
			{
				_signalLevelsUpdater.AddDeviceSignalLevels(args.DeviceData);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Не удалось обновить данные сигналов по устройству: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Errors are logged and swallowed, because an exception escaping a thread-pool timer
		/// callback would end the process.
		/// </summary>
		void OnUpdateTimerElapsed(object state)
		{
			try
			{
				// Fade per tick; for example, 20 per second at 4 updates per second gives 5 per
				// tick.
				var fadePerSecond = _settings.SignalLevelFadePerSecond / _settings.UpdateFrequence;
				_signalLevelsUpdater.Update(fadePerSecond);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Ошибка при обновлении уровней сигналов для устройств: {0}", ex.Message);
			}
		}

		private async Task StopAndCleanup()
		{
			// The field is cleared before the remote call, so a later Stop or Dispose sees
			// monitoring as stopped even if that call throws. The finally block still unhooks the
			// listener and disposes the timer.
			var endPoint = _listenerEndPoint;
			_listenerEndPoint = null;
			try
			{
				await _synapseService.StopAbonentSignalMonitoring(endPoint.Address.ToString(), endPoint.Port);
			}
			finally
			{
				if (_signalLevelListener != null)
				{
					_signalLevelListener.OnDeviceDataRecieved -= OnDeviceDataRecieved;
					_signalLevelListener.Stop();
				}
				_updateTimer?.Dispose();
			}
		}
	}
}
