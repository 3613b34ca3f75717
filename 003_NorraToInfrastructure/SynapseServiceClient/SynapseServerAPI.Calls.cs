/*
 * Sends each Synapse API operation as an HTTP request and turns the reply into an
 * HttpOperationResponse. Every public call is a one-line wrapper that hands SendAsync the
 * following: an operation name for tracing, the HTTP method, a relative route, an optional id for
 * the {id} placeholder, an optional JSON body, a reader for the 200 body, the session id, and
 * whether that session is required. SendAsync validates those arguments, builds the URL and
 * headers, and sends the request through this.HttpClient. It then throws on unexpected status
 * codes and otherwise deserializes the body, with Read<T> as the reader that the data calls pass
 * in. The constructor runs Initialize, and BaseUri must be set before any call.
 */
using Microsoft.Rest;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using NorraTo.Infrastructure.SynapseServiceClient.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
  public partial class SynapseServerAPI
  {
    /// <summary>
    /// Must be set before the first call, because SendAsync reads its AbsoluteUri to build every
    /// URL and a null value throws NullReferenceException there.
    /// </summary>
    public Uri BaseUri { get; set; }

    /// <summary>
    /// Only Initialize assigns this, once, from the constructor; SendAsync uses it to write request
    /// bodies.
    /// </summary>
    public JsonSerializerSettings SerializationSettings { get; private set; }

    /// <summary>
    /// Used by Read&lt;T&gt; for 200 bodies and by SendAsync for ProblemDetails on error codes.
    /// </summary>
    public JsonSerializerSettings DeserializationSettings { get; private set; }

    /// <summary>
    /// The handlers go straight to the base constructor; Initialize then sets both serializer
    /// settings so they are ready before any call.
    /// </summary>
    public SynapseServerAPI(params DelegatingHandler[] handlers)
      : base(handlers)
    {
      this.Initialize();
    }

    private void Initialize()
    {
      // Request JSON is indented, writes dates in ISO format as UTC and omits null properties, so
      // a body field left null is absent rather than sent as null. ReadOnlyJsonContractResolver
      // and Iso8601TimeSpanConverter come from Microsoft.Rest.Serialization; the converter writes
      // TimeSpan values as ISO 8601 durations, so 90 minutes becomes PT1H30M.
      this.SerializationSettings = new JsonSerializerSettings
      {
        Formatting = Formatting.Indented,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
        ContractResolver = new ReadOnlyJsonContractResolver(),
        Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
      };
      // Mirrors the writing options except Formatting, which has no effect when reading.
      this.DeserializationSettings = new JsonSerializerSettings
      {
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
        ContractResolver = new ReadOnlyJsonContractResolver(),
        Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
      };
    }

    public Task<HttpOperationResponse<object>> LoginWithHttpMessagesAsync(
      LoginParams loginParams,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // sessionRequired is false and no session is passed, so no Synapse-SessionId header is sent.
      // On 200 the body must be a JSON string literal: "abc" gives abc, while bare text makes
      // Read<string> fail, which surfaces as SerializationException.
      return SendAsync<object>("Login", "POST", "api/login", null, loginParams, Read<string>, null, false, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetCurrentUserWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetCurrentUser", "GET", "api/user", null, null, Read<User>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> LogoutWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // No body and no reader, so on 200 the content is not read and Body stays null; only an
      // accepted error code fills it.
      return SendAsync<ProblemDetails>("Logout", "POST", "api/logout", null, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetDevicesWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // The data getters follow one pattern: GET with no body, a required session, and Read of the
      // expected type. On 200 Body is the deserialized value, here IList<Device>; on an accepted
      // error code Body is a ProblemDetails instead.
      return SendAsync<object>("GetDevices", "GET", "api/devices", null, null, Read<IList<Device>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetGroupsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetGroups", "GET", "api/groups", null, null, Read<IList<Group>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetUsersWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetUsers", "GET", "api/users", null, null, Read<IList<User>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetLayoutsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetLayouts", "GET", "api/layouts", null, null, Read<IList<LayoutInfo>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetLayoutWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // The only GET that takes an id: a null id throws ValidationException in SendAsync before
      // any request, and the id replaces {id} in api/layout/{id}.
      return SendAsync<object>("GetLayout", "GET", "api/layout/{id}", id, null, Read<Layout>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetConnectionsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetConnections", "GET", "api/connections", null, null, Read<IList<Connection>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetCurrentUserSettingsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetCurrentUserSettings", "GET", "api/user/settings", null, null, Read<UserSettings>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetMixerConfigWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetMixerConfig", "GET", "api/mixer", null, null, Read<MixerConfig>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetSynIntercomGroupsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetSynIntercomGroups", "GET", "api/synintercom/groups", null, null, Read<IList<SynIntercomGroup>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetPflWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetPfl", "GET", "api/pfl", null, null, Read<PflConfig>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetServerConfigWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetServerConfig", "GET", "api/serverconfig", null, null, Read<ServerConfig>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetIntercomAbonentsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetIntercomAbonents", "GET", "api/intercom/abonents", null, null, Read<IList<IntercomAbonent>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetNotifyItemsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("GetNotifyItems", "GET", "api/notify", null, null, Read<IList<Notify>>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteDeviceWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Delete calls send DELETE with the escaped id in the route and no body.
      return SendAsync<ProblemDetails>("DeleteDevice", "DELETE", "api/device/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> UpdateDeviceVersionWithHttpMessagesAsync(
      string versionFileName,
      IList<string> devices,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // The two arguments are wrapped in one UpdatingDevices object, which becomes the JSON body
      // of a PUT.
      return SendAsync<ProblemDetails>("UpdateDeviceVersion", "PUT", "api/device/version", null, new UpdatingDevices(versionFileName, devices), null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> CreateGroupWithHttpMessagesAsync(
      Group group,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Create calls POST the object and read the 200 body with Read<string>. Body is therefore a
      // string on success and a ProblemDetails on an accepted error code.
      return SendAsync<object>("CreateGroup", "POST", "api/group", null, group, Read<string>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ChangeGroupWithHttpMessagesAsync(
      Group group,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Change calls PUT the whole object with no reader; null properties are left out of the JSON
      // by SerializationSettings.
      return SendAsync<ProblemDetails>("ChangeGroup", "PUT", "api/group", null, group, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteGroupWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("DeleteGroup", "DELETE", "api/group/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> CreateLayoutWithHttpMessagesAsync(
      Layout layout,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("CreateLayout", "POST", "api/layout", null, layout, Read<string>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ChangeLayoutWithHttpMessagesAsync(
      Layout layout,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("ChangeLayout", "PUT", "api/layout", null, layout, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteLayoutWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("DeleteLayout", "DELETE", "api/layout/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> CreateConnectionWithHttpMessagesAsync(
      Connection connection,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("CreateConnection", "POST", "api/connection", null, connection, Read<string>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteConnectionWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("DeleteConnection", "DELETE", "api/connection/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> BlockConnectionWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Block and unblock PUT to a sub-route of the connection with no body, so no Content or
      // Content-Type is set.
      return SendAsync<ProblemDetails>("BlockConnection", "PUT", "api/connection/{id}/block", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> UnBlockConnectionWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("UnBlockConnection", "PUT", "api/connection/{id}/unblock", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> SetPflWithHttpMessagesAsync(
      PflConfig pflConfig,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("SetPfl", "PUT", "api/pfl", null, pflConfig, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> SetVuWithHttpMessagesAsync(
      VuConfig vuConfig,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("SetVu", "PUT", "api/vu", null, vuConfig, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> CreateUserWithHttpMessagesAsync(
      User user,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("CreateUser", "POST", "api/user", null, user, Read<string>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ChangeUserWithHttpMessagesAsync(
      User user,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("ChangeUser", "PUT", "api/user", null, user, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteUserWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("DeleteUser", "DELETE", "api/user/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> SetIntercomEventWithHttpMessagesAsync(
      IntercomEvent intercomEvent,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("SetIntercomEvent", "PUT", "api/intercom/event", null, intercomEvent, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> SetIntercomToneWithHttpMessagesAsync(
      bool state,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // The bare bool is wrapped as IntercomToneEvent { State } so the body is a JSON object
      // rather than a literal true or false.
      return SendAsync<ProblemDetails>("SetIntercomTone", "PUT", "api/intercom/tone", null, new IntercomToneEvent { State = state }, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ChangeMixerConfigWithHttpMessagesAsync(
      MixerConfig mixerConfig,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("ChangeMixerConfig", "PUT", "api/mixer", null, mixerConfig, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> CreateSynIntercomGroupWithHttpMessagesAsync(
      SynIntercomGroup synIntercomGroup,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<object>("CreateSynIntercomGroup", "POST", "api/synintercom/group", null, synIntercomGroup, Read<string>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ChangeSynIntercomGroupWithHttpMessagesAsync(
      SynIntercomGroup synIntercomGroup,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("ChangeSynIntercomGroup", "PUT", "api/synintercom/group", null, synIntercomGroup, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> DeleteSynIntercomGroupWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      return SendAsync<ProblemDetails>("DeleteSynIntercomGroup", "DELETE", "api/synintercom/group/{id}", id, null, null, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<object>> GetLicenseInfoWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Body is a License on 200.
      return SendAsync<object>("GetLicenseInfo", "GET", "api/license", null, null, Read<License>, synapseSessionId, true, customHeaders, cancellationToken);
    }

    public Task<HttpOperationResponse<ProblemDetails>> ShutdownProxyWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // The only call that passes a session without requiring it: a null session skips both the
      // check and the header, and a non-null one is sent as usual.
      return SendAsync<ProblemDetails>("ShutdownProxy", "POST", "api/shutdown", null, null, null, synapseSessionId, false, customHeaders, cancellationToken);
    }

    /// <summary>
    /// Generic reader passed to SendAsync as a Func&lt;string, object&gt;, so the value comes back
    /// boxed. Every call that passes a reader has TResult object, so the later cast cannot fail.
    /// Parse errors arrive as JsonException, which SendAsync turns into SerializationException.
    /// </summary>
    private object Read<T>(string content)
    {
      return SafeJsonConvert.DeserializeObject<T>(content, this.DeserializationSettings);
    }

    /// <summary>
    /// Общая часть всех вызовов: 200 - успех (тело читает readOk, если оно есть), 401/404/406/422/500 - ProblemDetails в Body
    /// </summary>
    private async Task<HttpOperationResponse<TResult>> SendAsync<TResult>(
      string operationName,
      string method,
      string path,
      string id,
      object content,
      Func<string, object> readOk,
      string synapseSessionId,
      bool sessionRequired,
      Dictionary<string, List<string>> customHeaders,
      CancellationToken cancellationToken)
    {
      // Argument checks come first, so a bad call throws ValidationException before tracing or
      // network work. id is required only when the route has an {id} placeholder, and the session
      // only when sessionRequired is true.
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (id == null && path.Contains("{id}"))
        throw new ValidationException(cannotBeNull, nameof (id));
      if (synapseSessionId == null && sessionRequired)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      // Tracing is decided once here, so every later trace call in this invocation follows the
      // same decision and uses the same invocation id.
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        if (id != null)
          tracingParameters.Add(nameof (id), id);
        if (content != null)
          tracingParameters.Add(nameof (content), content);
        tracingParameters.Add(nameof (synapseSessionId), synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), cancellationToken);
        ServiceClientTracing.Enter(invocationId, this, operationName, tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), path).ToString();
      // The id is percent-escaped before it replaces {id}, so "a b" becomes a%20b and spaces or
      // reserved characters are not read as URL syntax.
      if (id != null)
        url = url.Replace("{id}", Uri.EscapeDataString(id));
      HttpRequestMessage _httpRequest = new HttpRequestMessage();
      _httpRequest.Method = new HttpMethod(method);
      _httpRequest.RequestUri = new Uri(url);
      // The Remove guard only matters if the header is already present, which a freshly created
      // request does not have; TryAddWithoutValidation passes the value through unchecked.
      if (synapseSessionId != null)
      {
        if (_httpRequest.Headers.Contains("Synapse-SessionId"))
          _httpRequest.Headers.Remove("Synapse-SessionId");
        _httpRequest.Headers.TryAddWithoutValidation("Synapse-SessionId", synapseSessionId);
      }
      // Custom headers are applied after the session header, so an entry named Synapse-SessionId
      // replaces the session argument. Each entry replaces any same-named header and sends all of
      // its values.
      if (customHeaders != null)
      {
        foreach (KeyValuePair<string, List<string>> keyValuePair in customHeaders)
        {
          if (_httpRequest.Headers.Contains(keyValuePair.Key))
            _httpRequest.Headers.Remove(keyValuePair.Key);
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
        }
      }
      // Kept as text so the exact body can be attached to an HttpOperationException. It stays null
      // for bodyless calls, which then send no Content at all.
      string _requestContent = null;
      if (content != null)
      {
        _requestContent = SafeJsonConvert.SerializeObject(content, this.SerializationSettings);
        _httpRequest.Content = new StringContent(_requestContent, Encoding.UTF8);
        // Set explicitly to application/json with utf-8, replacing the text/plain type that
        // StringContent uses by default.
        _httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
      }
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      // Cancellation is checked before sending and again once the response arrives, so a token
      // cancelled during the exchange stops before the body is read.
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = null;
      // Only 200, 401, 404, 406, 422 and 500 count as answers. Any other status, such as 400 or
      // 204, throws an HttpOperationException carrying the request and response text, after both
      // messages are disposed.
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.NotAcceptable && statusCode != HttpStatusCode.UnprocessableEntity && statusCode != HttpStatusCode.InternalServerError)
      {
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", statusCode));
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, _ex);
        _httpRequest.Dispose();
        if (_httpResponse != null)
          _httpResponse.Dispose();
        throw _ex;
      }
      // From here the caller owns Request and Response, which are returned inside the result
      // without being disposed.
      HttpOperationResponse<TResult> _result = new HttpOperationResponse<TResult>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      // The content is read only when there is something to parse: any accepted error code, or 200
      // with a reader. A 200 without a reader leaves Body at its default, null. On 200 the reader
      // decides the type, while an error code in this branch yields a ProblemDetails; a 404 from
      // GetDevices therefore gives a ProblemDetails, not an IList<Device>.
      if (statusCode != HttpStatusCode.OK || readOk != null)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          // The cast to TResult holds for every call in this class. Object-typed calls accept
          // either branch, and ProblemDetails-typed calls have no reader, so they reach this line
          // only with an error status.
          _result.Body = (TResult) (statusCode == HttpStatusCode.OK ? readOk(_responseContent) : SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings));
        }
        catch (JsonException ex)
        {
          // Only JSON errors are converted into SerializationException with the raw text attached.
          // Both messages are disposed first because the caller never receives them.
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // Exit is traced only on this success path; the thrown paths leave without it.
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, _result);
      return _result;
    }
  }
}
