/*
 * Wraps each generated Synapse operation in a shorter extension method on ISynapseServerAPI. Every
 * wrapper forwards its arguments, a null, and the cancellation token to the matching
 * WithHttpMessagesAsync call, then hands the resulting task to CallAsync, the single place where
 * responses are checked. CallAsync awaits the request and turns serialization failures and
 * unclassified SynapseCallErrorException instances into classified ones. It then disposes the
 * response, throws for any status other than 200, and otherwise returns the body. Wrappers with a
 * result cast that body to their declared type; the others return CallAsync's task as a plain
 * Task, so the body is dropped.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using NorraTo.Application.Exceptions;
using NorraTo.Infrastructure.SynapseServiceClient.Models;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Вызовы Synapse API. В отличие от сгенерированных, при ответе с ошибкой бросают <see cref="SynapseCallErrorException"/>
    /// </summary>
    public static class SynapseServerAPIExtensions
    {
        /// <summary>
        /// This is the only wrapper that takes no session id. It sends the LoginParams and casts
        /// the 200 body to string.
        /// </summary>
        public static async Task<string> LoginAsync(this ISynapseServerAPI operations, LoginParams loginParams, CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) lets the cast after the await run without returning to the
            // caller's synchronization context. Every awaiting wrapper below repeats this pattern.
            return (string)await CallAsync(operations.LoginWithHttpMessagesAsync(loginParams, null, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// Like every session-scoped call here, it passes synapseSessionId through unchanged and
        /// leaves checking it to the generated call and the server.
        /// </summary>
        public static async Task<User> GetCurrentUserAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (User)await CallAsync(operations.GetCurrentUserWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// This method is not marked async. The Task&lt;TBody&gt; from CallAsync is returned as a
        /// plain Task, so no extra state machine is built, and errors from the request or status
        /// check surface only when the caller awaits. The Reset, Change, Delete, Block, UnBlock,
        /// Set, UpdateDeviceVersion and ShutdownProxy wrappers use the same shape.
        /// </summary>
        public static Task LogoutAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.LogoutWithHttpMessagesAsync(synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// The cast to IList&lt;Device&gt; succeeds for any body object that implements that
        /// interface. A null body casts to null without error, so callers may receive null rather
        /// than an empty list. The other list getters behave the same way.
        /// </summary>
        public static async Task<IList<Device>> GetDevicesAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<Device>)await CallAsync(operations.GetDevicesWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<Group>> GetGroupsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<Group>)await CallAsync(operations.GetGroupsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<User>> GetUsersAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<User>)await CallAsync(operations.GetUsersWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<LayoutInfo>> GetLayoutsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<LayoutInfo>)await CallAsync(operations.GetLayoutsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// The layout id comes before the session id, in the same order as the generated call. The
        /// id-taking Reset, Delete, Block and UnBlock wrappers follow the same order.
        /// </summary>
        public static async Task<Layout> GetLayoutAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (Layout)await CallAsync(operations.GetLayoutWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<Connection>> GetConnectionsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<Connection>)await CallAsync(operations.GetConnectionsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<UserSettings> GetCurrentUserSettingsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (UserSettings)await CallAsync(operations.GetCurrentUserSettingsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<MixerConfig> GetMixerConfigAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (MixerConfig)await CallAsync(operations.GetMixerConfigWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<SynIntercomGroup>> GetSynIntercomGroupsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<SynIntercomGroup>)await CallAsync(operations.GetSynIntercomGroupsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<PflConfig> GetPflAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (PflConfig)await CallAsync(operations.GetPflWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<ServerConfig> GetServerConfigAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (ServerConfig)await CallAsync(operations.GetServerConfigWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<IntercomAbonent>> GetIntercomAbonentsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<IntercomAbonent>)await CallAsync(operations.GetIntercomAbonentsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static async Task<IList<Notify>> GetNotifyItemsAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (IList<Notify>)await CallAsync(operations.GetNotifyItemsWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ResetDeviceAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ResetDeviceWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// The DeviceConfig object is passed as-is. Its serialization happens inside the generated
        /// call, not here.
        /// </summary>
        public static Task ChangeDeviceAsync(this ISynapseServerAPI operations, DeviceConfig deviceConfig, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeDeviceWithHttpMessagesAsync(deviceConfig, synapseSessionId, null, cancellationToken));
        }

        public static Task DeleteDeviceAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteDeviceWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// The version file name and the list of device strings go straight through. Nothing here
        /// checks for a null or empty list, so that case is left to the generated call and the
        /// server.
        /// </summary>
        public static Task UpdateDeviceVersionAsync(this ISynapseServerAPI operations, string versionFileName, IList<string> devices, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.UpdateDeviceVersionWithHttpMessagesAsync(versionFileName, devices, synapseSessionId, null, cancellationToken));
        }

        public static Task ChangeAbonentAsync(this ISynapseServerAPI operations, Abonent abonentConfig, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeAbonentWithHttpMessagesAsync(abonentConfig, synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// Create wrappers return the 200 body as a string. The cast throws InvalidCastException if
        /// the body is a non-null object of some other type, and that exception is not converted
        /// into SynapseCallErrorException.
        /// </summary>
        public static async Task<string> CreateGroupAsync(this ISynapseServerAPI operations, Group group, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (string)await CallAsync(operations.CreateGroupWithHttpMessagesAsync(group, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ChangeGroupAsync(this ISynapseServerAPI operations, Group group, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeGroupWithHttpMessagesAsync(group, synapseSessionId, null, cancellationToken));
        }

        public static Task DeleteGroupAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteGroupWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        public static async Task<string> CreateLayoutAsync(this ISynapseServerAPI operations, Layout layout, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (string)await CallAsync(operations.CreateLayoutWithHttpMessagesAsync(layout, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ChangeLayoutAsync(this ISynapseServerAPI operations, Layout layout, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeLayoutWithHttpMessagesAsync(layout, synapseSessionId, null, cancellationToken));
        }

        public static Task DeleteLayoutAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteLayoutWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        public static async Task<string> CreateConnectionAsync(this ISynapseServerAPI operations, Connection connection, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (string)await CallAsync(operations.CreateConnectionWithHttpMessagesAsync(connection, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task DeleteConnectionAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteConnectionWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// Block and UnBlock differ only in the generated operation they call. Both report success
        /// solely by a 200 status.
        /// </summary>
        public static Task BlockConnectionAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.BlockConnectionWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        public static Task UnBlockConnectionAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.UnBlockConnectionWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        public static Task SetPflAsync(this ISynapseServerAPI operations, PflConfig pflConfig, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.SetPflWithHttpMessagesAsync(pflConfig, synapseSessionId, null, cancellationToken));
        }

        public static Task SetVuAsync(this ISynapseServerAPI operations, VuConfig vuConfig, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.SetVuWithHttpMessagesAsync(vuConfig, synapseSessionId, null, cancellationToken));
        }

        public static async Task<string> CreateUserAsync(this ISynapseServerAPI operations, User user, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (string)await CallAsync(operations.CreateUserWithHttpMessagesAsync(user, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ChangeUserAsync(this ISynapseServerAPI operations, User user, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeUserWithHttpMessagesAsync(user, synapseSessionId, null, cancellationToken));
        }

        public static Task DeleteUserAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteUserWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        public static Task ChangeMixerConfigAsync(this ISynapseServerAPI operations, MixerConfig mixerConfig, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeMixerConfigWithHttpMessagesAsync(mixerConfig, synapseSessionId, null, cancellationToken));
        }

        public static async Task<string> CreateSynIntercomGroupAsync(this ISynapseServerAPI operations, SynIntercomGroup synIntercomGroup, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (string)await CallAsync(operations.CreateSynIntercomGroupWithHttpMessagesAsync(synIntercomGroup, synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ChangeSynIntercomGroupAsync(this ISynapseServerAPI operations, SynIntercomGroup synIntercomGroup, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.ChangeSynIntercomGroupWithHttpMessagesAsync(synIntercomGroup, synapseSessionId, null, cancellationToken));
        }

        public static Task DeleteSynIntercomGroupAsync(this ISynapseServerAPI operations, string id, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return CallAsync(operations.DeleteSynIntercomGroupWithHttpMessagesAsync(id, synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// The body is cast to License after the status check. A non-200 answer never reaches the
        /// cast because CallAsync throws first.
        /// </summary>
        public static async Task<License> GetLicenseInfoAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            return (License)await CallAsync(operations.GetLicenseInfoWithHttpMessagesAsync(synapseSessionId, null, cancellationToken)).ConfigureAwait(false);
        }

        public static Task ShutdownProxyAsync(this ISynapseServerAPI operations, string synapseSessionId, CancellationToken cancellationToken = default)
        {
            // As with every wrapper without a result, success means only that the server answered
            // 200. Any body it sent is discarded.
            return CallAsync(operations.ShutdownProxyWithHttpMessagesAsync(synapseSessionId, null, cancellationToken));
        }

        /// <summary>
        /// Ответ 200 отдает тело, ответ с ProblemDetails и нечитаемое тело превращает в <see cref="SynapseCallErrorException"/>
        /// </summary>
        private static async Task<TBody> CallAsync<TBody>(Task<HttpOperationResponse<TBody>> call)
        {
            // The variable is declared outside the try so the using block can reach it. Each catch
            // rethrows, so it is always assigned by the time execution gets past the try.
            HttpOperationResponse<TBody> response;
            try
            {
                // The caller started the request while building the task. Any exception thrown
                // while building that task happens before CallAsync runs and never reaches these
                // catch blocks. A SynapseCallErrorException that already carries a SpecificProblem
                // or ProblemDetails fails the second filter and passes through unchanged, so a
                // classified error is never relabelled UnexpectedData. Exceptions of any other
                // type, such as cancellation, also propagate unchanged.
                response = await call.ConfigureAwait(false);
            }
            catch (SerializationException e)
            {
                // The Microsoft.Rest SerializationException, raised for a body that cannot be
                // read, is wrapped here. The original is kept as the inner exception, and the
                // error is tagged SerializationError so callers can tell it apart from
                // server-reported problems.
                throw new SynapseCallErrorException(e.Message, e, SynapseCallErrorException.RequestProcessProblem.SerializationError);
            }
            catch (SynapseCallErrorException e) when (e.SpecificProblem == null && e.ProblemDetails == null)
            {
                // NotifyConverter: тело прочитано, но данные в нем не те
                throw new SynapseCallErrorException(e.Message, e, SynapseCallErrorException.RequestProcessProblem.UnexpectedData);
            }
            // The response is disposed on both the throw path and the return path below.
            using (response)
            {
                // Only 200 counts as success. A 201, a 204 or any other 2xx code also becomes an
                // exception.
                if (response.Response.StatusCode != HttpStatusCode.OK)
                {
                    // The as-cast yields null when the body is not ProblemDetails, and
                    // ToApplication is then skipped, so the exception carries only the numeric
                    // status. For example, a 404 with a ProblemDetails body produces the converted
                    // details plus 404, while a 500 with a body of another type produces null
                    // details plus 500.
                    throw new SynapseCallErrorException((response.Body as ProblemDetails)?.ToApplication(), (int)response.Response.StatusCode);
                }
                // The body is read inside the using block, before the response is disposed.
                return response.Body;
            }
        }
    }
}
