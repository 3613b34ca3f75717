/*
 * Declares the calls a Synapse HTTP client offers. Each is asynchronous and returns an
 * HttpOperationResponse holding the request, the response and a deserialized Body. Every member
 * except login takes a session id, and all take optional extra headers and a cancellation token.
 * For the calls SynapseServerAPI routes through SendAsync, object-typed members return the typed
 * payload as Body on HTTP 200 and a ProblemDetails on 401, 404, 406, 422 or 500, so callers must
 * check the status or runtime type before casting. ProblemDetails-typed members carry a Body only
 * on those error codes.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using NorraTo.Infrastructure.SynapseServiceClient.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Synapse API: маршруты и тела запросов перечислены в README.md (раздел Synapse API)
    /// </summary>
    public interface ISynapseServerAPI : IDisposable
    {
        Uri BaseUri { get; set; }

        /// <summary>
        /// JSON settings for request bodies; the implementation omits null properties, so an unset
        /// field is absent from the body.
        /// </summary>
        JsonSerializerSettings SerializationSettings { get; }

        /// <summary>
        /// JSON settings for reading both 200 payloads and ProblemDetails bodies.
        /// </summary>
        JsonSerializerSettings DeserializationSettings { get; }

        /// <summary>
        /// The only member with no session argument. The login parameters form the JSON body, and
        /// on 200 Body is the string parsed from the JSON reply.
        /// </summary>
        Task<HttpOperationResponse<object>> LoginWithHttpMessagesAsync(LoginParams loginParams, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Body is a User on 200 or a ProblemDetails on an accepted error code, which is why the
        /// type is object.
        /// </summary>
        Task<HttpOperationResponse<object>> GetCurrentUserWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends no body and reads nothing on 200, so a successful logout leaves Body null.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> LogoutWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// The getters from here to GetNotifyItems, apart from GetLayout, take only the session and
        /// return the deserialized list or object as Body on 200; here that is IList&lt;Device&gt;.
        /// </summary>
        Task<HttpOperationResponse<object>> GetDevicesWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetGroupsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetUsersWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetLayoutsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Needs an id as well: a null id throws ValidationException before sending, and the id is
        /// percent-escaped into the route.
        /// </summary>
        Task<HttpOperationResponse<object>> GetLayoutWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetConnectionsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetCurrentUserSettingsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetMixerConfigWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Reads the groups that the SynIntercomGroup create, change and delete members manage, all
        /// under api/synintercom.
        /// </summary>
        Task<HttpOperationResponse<object>> GetSynIntercomGroupsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetPflWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetServerConfigWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Intercom abonents are served as their own list from api/intercom/abonents, separate from
        /// GetAbonents.
        /// </summary>
        Task<HttpOperationResponse<object>> GetIntercomAbonentsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetNotifyItemsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ResetDeviceWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ChangeDeviceWithHttpMessagesAsync(DeviceConfig deviceConfig, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> DeleteDeviceWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// The file name and the device list are sent together as one UpdatingDevices body in a
        /// PUT.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> UpdateDeviceVersionWithHttpMessagesAsync(string versionFileName, IList<string> devices, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> GetAbonentsWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ChangeAbonentWithHttpMessagesAsync(Abonent abonentConfig, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Create members POST the object and return Body as a string read from a JSON string on
        /// 200, or as a ProblemDetails on an accepted error code.
        /// </summary>
        Task<HttpOperationResponse<object>> CreateGroupWithHttpMessagesAsync(Group group, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Change members PUT the whole object and return no data on success.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> ChangeGroupWithHttpMessagesAsync(Group group, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete members put the id in the route and send no body.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> DeleteGroupWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> CreateLayoutWithHttpMessagesAsync(Layout layout, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ChangeLayoutWithHttpMessagesAsync(Layout layout, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> DeleteLayoutWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> CreateConnectionWithHttpMessagesAsync(Connection connection, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> DeleteConnectionWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Blocking and unblocking are PUTs to sub-routes of the connection, with no body.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> BlockConnectionWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> UnBlockConnectionWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> SetPflWithHttpMessagesAsync(PflConfig pflConfig, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> SetVuWithHttpMessagesAsync(VuConfig vuConfig, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> CreateUserWithHttpMessagesAsync(User user, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ChangeUserWithHttpMessagesAsync(User user, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> DeleteUserWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends the event as the JSON body of a PUT to api/intercom/event; success leaves Body
        /// null.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> SetIntercomEventWithHttpMessagesAsync(IntercomEvent intercomEvent, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a bare bool, which the implementation wraps as an IntercomToneEvent so the body is
        /// a JSON object.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> SetIntercomToneWithHttpMessagesAsync(bool state, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes the mixer configuration that GetMixerConfig reads; both use api/mixer.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> ChangeMixerConfigWithHttpMessagesAsync(MixerConfig mixerConfig, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<object>> CreateSynIntercomGroupWithHttpMessagesAsync(SynIntercomGroup synIntercomGroup, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> ChangeSynIntercomGroupWithHttpMessagesAsync(SynIntercomGroup synIntercomGroup, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        Task<HttpOperationResponse<ProblemDetails>> DeleteSynIntercomGroupWithHttpMessagesAsync(string id, string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Body is a License on 200.
        /// </summary>
        Task<HttpOperationResponse<object>> GetLicenseInfoWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a session but does not require it: with null, no Synapse-SessionId header is sent
        /// and validation does not fail.
        /// </summary>
        Task<HttpOperationResponse<ProblemDetails>> ShutdownProxyWithHttpMessagesAsync(string synapseSessionId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default);
    }
}
