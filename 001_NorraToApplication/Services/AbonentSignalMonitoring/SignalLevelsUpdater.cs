/*
 * Collects incoming device signal readings into a batch and, on each Update, applies them to the
 * abonents of every device in the DomainStore. Update swaps the batch under a lock and works on
 * the copy it took. It keeps the last data received per device so that a device silent this round
 * still sets its flags. New levels come from SignalLevelHelper, so missing readings fade out
 * rather than drop at once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using NorraTo.Application.Store;

namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	internal class SignalLevelsUpdater : ISignalLevelsUpdater
	{
		public SignalLevelsUpdater( DomainStore store )
		{
			_store = store;
		}
		private readonly DomainStore _store;

		private DeviceSignalsDictionary _deviceSignalsBatch
			= new DeviceSignalsDictionary();
		private readonly object _batchLock = new object();

		public void AddDeviceSignalLevels( DeviceSignalData data )
		{
			// A newer reading from the same device replaces the older one, so only the latest per
			// device reaches Update.
			lock ( _batchLock )
				_deviceSignalsBatch.AddOrUpdate( data.DeviceId, data, ( key, oldValue ) => data );
		}

		public void Update( double fadeValue )
		{
			DeviceSignalsDictionary currentBatch;
			lock ( _batchLock )
			{
				currentBatch = _deviceSignalsBatch;
				//Сразу заменяем словарь, чтобы вновь поступающие данные не мешали обработке
				_deviceSignalsBatch = new DeviceSignalsDictionary();
			}

			// Readings keyed by the current session id are the operator's own. Only the in level
			// on port 0 is used, and it is passed to every abonent below.
			if ( currentBatch.TryGetValue( _store.ActiveUserParams.SessionId, out var operatorData ) )
			{
				if ( operatorData != null &&  operatorData.PortSignals.Count() > 0 )
				{
					var operatorPortSignal = operatorData.PortSignals[ 0 ];
					_lastOperatorSignalIn.Value = SignalLevelHelper.GetNewSignalValue(
						_lastOperatorSignalIn.Value,
						operatorPortSignal.InSignal,
						fadeValue );
				}
			}
			
			foreach ( var device in _store.Devices )
			{
				currentBatch.TryGetValue( device.Id, out var deviceData );
				
				foreach ( var abonent in device.Abonents )
				{
					double? inSignal = default, outSignal = default;
					bool isInvalidIn = false, isInvalidOut = false;
					
					if ( deviceData != null )
					{
						// abonent.Port indexes the 17-entry array, so it must be 0 to 16.
						var signal = deviceData.PortSignals[ abonent.Port ];
						inSignal = signal.InSignal;
						outSignal = signal.OutSignal;
						
						isInvalidIn = inSignal.HasValue;
						isInvalidOut = outSignal.HasValue;
						
						_lastRecievedDeviceData.AddOrUpdate( 
							device.Id, 
							deviceData, 
							( key, oldValue ) => deviceData );
					}
					else
					{
						// With no fresh data both levels stay null, so the current value fades.
						// Current -40 with fade 2 gives max(-100, -42) = -42, and a level at -100
						// or below becomes null.
						if ( _lastRecievedDeviceData.TryGetValue( device.Id, out var oldDeviceData ) )
						{
							var oldSignal = oldDeviceData.PortSignals[ abonent.Port ];
							isInvalidIn = oldSignal.InSignal.HasValue;
							isInvalidOut = oldSignal.OutSignal.HasValue;
						}
					}
					
					abonent.Signal.SetSignalLevels(
						SignalLevelHelper.GetNewSignalValue( abonent.Signal.In, inSignal, fadeValue ),
						SignalLevelHelper.GetNewSignalValue( abonent.Signal.Out, outSignal, fadeValue ),
						isInvalidIn,
						isInvalidOut,
						_lastOperatorSignalIn.Value );
				}
			}
		}

		private readonly DeviceSignalsDictionary _lastRecievedDeviceData = new DeviceSignalsDictionary();

		SafeObject<double?> _lastOperatorSignalIn = new SafeObject<double?>();

		private class DeviceSignalsDictionary : ConcurrentDictionary<string, DeviceSignalData>
		{
		}
	}
}
