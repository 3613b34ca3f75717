/*
 * Contract for collecting device signal readings and applying them periodically with a fade
 * amount.
 */
namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public interface ISignalLevelsUpdater
	{
		void AddDeviceSignalLevels( DeviceSignalData data );

		void Update( double fadeValue );
	}
}
