/*
 * Four asynchronous calls to a remote HTTP API, each sending one request and turning the reply
 * into an HttpOperationResponse. Every method follows the same path: reject null arguments,
 * optionally open a trace, build the URL from BaseUri, set the Synapse-SessionId header and then
 * any caller headers, attach a JSON body if the call has one, and send it through the shared
 * HttpClient. The status code is then checked against a per-method list. A listed status returns a
 * result whose Body is deserialized with the client's DeserializationSettings, and any other
 * status throws HttpOperationException. The client's BaseUri, HttpClient and serializer settings
 * are the only state the methods share.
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
  public partial class SynapseServerAPI : ServiceClient<SynapseServerAPI>, ISynapseServerAPI, IDisposable
  {
    /// <summary>
    /// Sends PUT api/device/{id}/reset with no body. On 200 the result is returned with Body left
    /// null, because no branch reads the content for OK. On 401, 404 and 500 the body is parsed as
    /// ProblemDetails and returned, not thrown. Every other status becomes an
    /// HttpOperationException.
    /// </summary>
    public async Task<HttpOperationResponse<ProblemDetails>> ResetDeviceWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      // Both arguments are checked before any tracing or network work, so a null argument fails
      // fast with a ValidationException naming the parameter, and nothing is sent.
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (id == null)
        throw new ValidationException(cannotBeNull, nameof (id));
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      // The tracing flag is read once, so every trace call in this invocation (Enter, SendRequest,
      // ReceiveResponse, then Error or Exit) is made consistently, even if tracing is switched on
      // or off mid-call.
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = null;
      if (shouldTrace)
      {
        // One invocation id ties together all trace events for this single call.
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (id), id);
        tracingParameters.Add(nameof (synapseSessionId), synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), cancellationToken);
        ServiceClientTracing.Enter(invocationId, this, "ResetDevice", tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), "api/device/{id}/reset").ToString();
      // The id is percent-escaped before substitution, so an id of "a b/c" becomes "a%20b%2Fc" and
      // cannot add extra path segments or break the URL.
      url = url.Replace("{id}", Uri.EscapeDataString(id));
      HttpRequestMessage _httpRequest = new HttpRequestMessage();
      _httpRequest.Method = new HttpMethod("PUT");
      _httpRequest.RequestUri = new Uri(url);
      // Any existing value is removed first, so the request carries exactly one Synapse-SessionId
      // value.
      if (synapseSessionId != null)
      {
        if (_httpRequest.Headers.Contains("Synapse-SessionId"))
          _httpRequest.Headers.Remove("Synapse-SessionId");
        _httpRequest.Headers.TryAddWithoutValidation("Synapse-SessionId", synapseSessionId);
      }
      if (customHeaders != null)
      {
        // Caller headers are applied after the session header with the same remove-then-add rule.
        // A custom entry named Synapse-SessionId therefore replaces the value set above, and each
        // list is sent as that header's full set of values.
        foreach (KeyValuePair<string, List<string>> keyValuePair in customHeaders)
        {
          if (_httpRequest.Headers.Contains(keyValuePair.Key))
            _httpRequest.Headers.Remove(keyValuePair.Key);
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
        }
      }
      // The reset call has no body, so this stays null. It is only used to populate the request
      // wrapper on the exception path.
      string _requestContent = null;
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      // This check throws OperationCanceledException if cancellation was requested before the
      // request goes out.
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      // A second check after the reply arrives means a cancellation requested during the exchange
      // still ends the call with OperationCanceledException, rather than returning a result.
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = null;
      // This is the list of accepted statuses for this operation: 200, 401, 404 and 500. Anything
      // else, such as 400 or 204, takes the exception path.
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.InternalServerError)
      {
        // The status is formatted by enum name, so a 400 reply gives the message "Operation
        // returned an invalid status code 'BadRequest'".
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", statusCode));
        // A missing content becomes an empty string, so the response wrapper attached to the
        // exception always holds a non-null body text for diagnostics.
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, _ex);
        // The caller never receives these objects on the throw path, so they are disposed here
        // before the exception leaves the method.
        _httpRequest.Dispose();
        if (_httpResponse != null)
          _httpResponse.Dispose();
        throw _ex;
      }
      // On the success path the live request and response are handed to the caller inside the
      // result and are not disposed here. Releasing them is left to whoever holds the result.
      HttpOperationResponse<ProblemDetails> _result = new HttpOperationResponse<ProblemDetails>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      // A 401 reply is expected to carry a problem description, which is returned as Body instead
      // of being thrown.
      if (statusCode == HttpStatusCode.Unauthorized)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          // If the error body is not valid JSON for ProblemDetails, the message objects are
          // released, and the raw text travels in the SerializationException so the unparsable
          // reply can still be inspected.
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 404 reply is read the same way, so a missing device shows up as a returned
      // ProblemDetails rather than an exception.
      if (statusCode == HttpStatusCode.NotFound)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 500 reply is also returned as ProblemDetails, so server failures for this call reach the
      // caller as data in Body.
      if (statusCode == HttpStatusCode.InternalServerError)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // Exit is traced only on a normal return. The throw paths above either trace Error or leave
      // the trace open.
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, _result);
      return _result;
    }

    /// <summary>
    /// Sends PUT api/device with deviceConfig as a JSON body. It accepts six statuses: 200 with no
    /// Body, and 401, 404, 406, 422 and 500 with a ProblemDetails Body. Every other status is
    /// thrown as HttpOperationException.
    /// </summary>
    public async Task<HttpOperationResponse<ProblemDetails>> ChangeDeviceWithHttpMessagesAsync(
      DeviceConfig deviceConfig,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (deviceConfig == null)
        throw new ValidationException(cannotBeNull, nameof (deviceConfig));
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (deviceConfig), deviceConfig);
        tracingParameters.Add(nameof (synapseSessionId), synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), cancellationToken);
        ServiceClientTracing.Enter(invocationId, this, "ChangeDevice", tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      // This route has no path parameter; the device to change is identified only by the
      // serialized body.
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), "api/device").ToString();
      HttpRequestMessage _httpRequest = new HttpRequestMessage();
      _httpRequest.Method = new HttpMethod("PUT");
      _httpRequest.RequestUri = new Uri(url);
      if (synapseSessionId != null)
      {
        if (_httpRequest.Headers.Contains("Synapse-SessionId"))
          _httpRequest.Headers.Remove("Synapse-SessionId");
        _httpRequest.Headers.TryAddWithoutValidation("Synapse-SessionId", synapseSessionId);
      }
      if (customHeaders != null)
      {
        foreach (KeyValuePair<string, List<string>> keyValuePair in customHeaders)
        {
          if (_httpRequest.Headers.Contains(keyValuePair.Key))
            _httpRequest.Headers.Remove(keyValuePair.Key);
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
        }
      }
      string _requestContent = null;
      // deviceConfig is serialized once with the client's SerializationSettings. The same string
      // is both sent and kept, so an exception wrapper shows exactly the bytes that were sent.
      if (deviceConfig != null)
      {
        _requestContent = SafeJsonConvert.SerializeObject(deviceConfig, this.SerializationSettings);
        _httpRequest.Content = new StringContent(_requestContent, Encoding.UTF8);
        // StringContent defaults to a text/plain media type, so the Content-Type header is
        // replaced to declare JSON with a UTF-8 charset matching the encoding used above.
        _httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
      }
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = null;
      // The parentheses only group the comparisons and do not change the logic: the request fails
      // unless the status is 200, 401, 404, 406, 422 or 500.
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && (statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.NotAcceptable) && (statusCode != HttpStatusCode.UnprocessableEntity && statusCode != HttpStatusCode.InternalServerError))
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
      HttpOperationResponse<ProblemDetails> _result = new HttpOperationResponse<ProblemDetails>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      if (statusCode == HttpStatusCode.Unauthorized)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      if (statusCode == HttpStatusCode.NotFound)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 406 reply is treated as an expected outcome, and its ProblemDetails is returned in Body.
      if (statusCode == HttpStatusCode.NotAcceptable)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 422 reply is likewise parsed into ProblemDetails. This is where the server's objection
      // to the submitted configuration reaches the caller.
      if (statusCode == HttpStatusCode.UnprocessableEntity)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // As with the other handled errors, a 500 body is returned rather than thrown, unless it
      // fails to parse.
      if (statusCode == HttpStatusCode.InternalServerError)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, _result);
      return _result;
    }

    /// <summary>
    /// Sends GET api/abonents with no body. Body is typed object because its runtime type depends
    /// on the status: IList&lt;Abonent&gt; on 200 and ProblemDetails on 401 or 500. Callers must
    /// therefore check the type or the status code before casting.
    /// </summary>
    public async Task<HttpOperationResponse<object>> GetAbonentsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (synapseSessionId), synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), cancellationToken);
        ServiceClientTracing.Enter(invocationId, this, "GetAbonents", tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), "api/abonents").ToString();
      HttpRequestMessage _httpRequest = new HttpRequestMessage();
      _httpRequest.Method = new HttpMethod("GET");
      _httpRequest.RequestUri = new Uri(url);
      if (synapseSessionId != null)
      {
        if (_httpRequest.Headers.Contains("Synapse-SessionId"))
          _httpRequest.Headers.Remove("Synapse-SessionId");
        _httpRequest.Headers.TryAddWithoutValidation("Synapse-SessionId", synapseSessionId);
      }
      if (customHeaders != null)
      {
        foreach (KeyValuePair<string, List<string>> keyValuePair in customHeaders)
        {
          if (_httpRequest.Headers.Contains(keyValuePair.Key))
            _httpRequest.Headers.Remove(keyValuePair.Key);
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
        }
      }
      // No request body exists for a GET, so only the exception wrapper uses this null value.
      string _requestContent = null;
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = null;
      // This call has the narrowest accepted list, 200, 401 and 500, so for example a 404 from
      // this route is thrown rather than returned.
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && statusCode != HttpStatusCode.InternalServerError)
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
      // The generic type is object so that one result type can carry either the list or a
      // ProblemDetails, as chosen by the branches below.
      HttpOperationResponse<object> _result = new HttpOperationResponse<object>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      if (statusCode == HttpStatusCode.OK)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          // The reply must be a JSON array. A JSON object here makes the deserializer throw, which
          // surfaces as a SerializationException, while the literal null yields a null Body.
          _result.Body = SafeJsonConvert.DeserializeObject<IList<Abonent>>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // On 401 the same Body property receives a ProblemDetails instead of a list.
      if (statusCode == HttpStatusCode.Unauthorized)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // On 500 the Body also holds a ProblemDetails, so a caller that assumes a list would fail on
      // a cast.
      if (statusCode == HttpStatusCode.InternalServerError)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, _result);
      return _result;
    }

    /// <summary>
    /// Sends PUT api/abonent with abonentConfig as a JSON body. 200 returns with no Body, and 401,
    /// 404, 422 and 500 return a ProblemDetails Body. Unlike ChangeDevice, a 406 reply is not
    /// accepted here and is thrown.
    /// </summary>
    public async Task<HttpOperationResponse<ProblemDetails>> ChangeAbonentWithHttpMessagesAsync(
      Abonent abonentConfig,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (abonentConfig == null)
        throw new ValidationException(cannotBeNull, nameof (abonentConfig));
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (abonentConfig), abonentConfig);
        tracingParameters.Add(nameof (synapseSessionId), synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), cancellationToken);
        ServiceClientTracing.Enter(invocationId, this, "ChangeAbonent", tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      // This is a fixed route with no placeholders, so no escaping step is needed.
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), "api/abonent").ToString();
      HttpRequestMessage _httpRequest = new HttpRequestMessage();
      _httpRequest.Method = new HttpMethod("PUT");
      _httpRequest.RequestUri = new Uri(url);
      if (synapseSessionId != null)
      {
        if (_httpRequest.Headers.Contains("Synapse-SessionId"))
          _httpRequest.Headers.Remove("Synapse-SessionId");
        _httpRequest.Headers.TryAddWithoutValidation("Synapse-SessionId", synapseSessionId);
      }
      if (customHeaders != null)
      {
        foreach (KeyValuePair<string, List<string>> keyValuePair in customHeaders)
        {
          if (_httpRequest.Headers.Contains(keyValuePair.Key))
            _httpRequest.Headers.Remove(keyValuePair.Key);
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
        }
      }
      string _requestContent = null;
      // The Abonent model is serialized with the same settings that GetAbonents uses to read it
      // back, keeping the JSON shape symmetric between the read and write calls.
      if (abonentConfig != null)
      {
        _requestContent = SafeJsonConvert.SerializeObject(abonentConfig, this.SerializationSettings);
        _httpRequest.Content = new StringContent(_requestContent, Encoding.UTF8);
        _httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
      }
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await this.HttpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = null;
      // The accepted statuses are 200, 401, 404, 422 and 500. A 406 reply, which ChangeDevice
      // accepts, is treated as invalid here.
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && (statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.UnprocessableEntity) && statusCode != HttpStatusCode.InternalServerError)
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
      // The result owns the request and response from here on, just as in the other methods.
      HttpOperationResponse<ProblemDetails> _result = new HttpOperationResponse<ProblemDetails>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      if (statusCode == HttpStatusCode.Unauthorized)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 404 reply is returned with its ProblemDetails rather than thrown.
      if (statusCode == HttpStatusCode.NotFound)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // A 422 reply carries the server's rejection of the submitted abonent data as
      // ProblemDetails.
      if (statusCode == HttpStatusCode.UnprocessableEntity)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      if (statusCode == HttpStatusCode.InternalServerError)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
        }
      }
      // The trace is closed with the finished result just before it is returned, matching the
      // Enter made at the start of the call.
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, _result);
      return _result;
    }
  }
}
