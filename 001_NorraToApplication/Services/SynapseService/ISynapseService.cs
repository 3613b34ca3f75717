/*
 * Asynchronous contract for the Synapse server. It covers login and logout, initial state and
 * notifications, and create, update and delete calls for devices, groups, abonents, boards,
 * connections, users and intercom groups. It also covers signal monitoring, intercom control,
 * device version updates, tone frequency and license info.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services.SynapseService
{
	public interface ISynapseService
	{
		Task<User> LoginAsync( string login, string password, string workstationId );
		Task LogoutAsync();
		Task<InitialStateResult> GetInitialState();
		/// <summary>
		/// Only this call takes a cancellation token, so a pending notification fetch can be
		/// cancelled.
		/// </summary>
		Task<List<NotifyBase>> GetNotifications(CancellationToken cancellationToken);
		Task ResetDevice( string id );
		Task UpdateDevice( Device device );
		Task<string> CreateGroup( string name, int? color );
		Task UpdateGroup( Group group );
		
		Task DeleteGroup( string id );
		
		Task UpdateAbonent( Abonent abonent );
		Task<string> CreateBoard( OperatorBoard board );
		Task UpdateBoard( OperatorBoard board);
		Task DeleteBoard( string id );
		Task<string> CreateConnection( List<Abonent> abonents, string masterAbonent );
		Task DeleteConnection( string id );
		Task LockConnection( string id );
		Task UnLockConnection( string id );
		Task ChangeOperatorMode( string abonentId, OperatorToAbonentMode mode );
		Task<string> CreateUser( string login, string password, UserRole role );
		Task DeleteUser( string id );
		Task UpdateUser( User user );
		Task StartAbonentSignalMonitoring( string ip, int port );
		Task StopAbonentSignalMonitoring( string ip, int port );
		/// <summary>
		/// The only synchronous member.
		/// </summary>
		string GetCurrentSessionId();
		
		Task CreateIntercomConnection( string abonentId );
		Task HangIntercomConnection( string abonentId );
		Task HangAllIntercomConnections();

		Task IntercomTurnTone( bool tone_state );

		Task DeleteDevice( string deviceId );

		/// <summary>
		/// Takes a file path and the list of devices to update with it.
		/// </summary>
		Task UpdateDeviceVersion( string filePath, List<string> devices );

		Task<bool> CheckIsServerAvaliable();

		Task ShutdownProxyAsync();
		Task SetToneFrequency( int frequency );

		Task<string> CreateIntercomGroup( string name, string description, List<SynIntercomGroupAbonent> abonents );
		Task UpdateIntercomGroup( SynIntercomGroup group );
		Task DeleteIntercomGroup( string id );

		Task<License> GetLicenseInfo();
	}
}
