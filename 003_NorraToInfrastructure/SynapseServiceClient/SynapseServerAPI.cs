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
    public async Task<HttpOperationResponse<ProblemDetails>> ResetDeviceWithHttpMessagesAsync(
      string id,
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (id == null)
        throw new ValidationException(cannotBeNull, nameof (id));
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = (string) null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (id), (object) id);
        tracingParameters.Add(nameof (synapseSessionId), (object) synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), (object) cancellationToken);
        ServiceClientTracing.Enter(invocationId, (object) this, "ResetDevice", (IDictionary<string, object>) tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
      string url = new Uri(new Uri(absoluteUri + (absoluteUri.EndsWith("/") ? "" : "/")), "api/device/{id}/reset").ToString();
      url = url.Replace("{id}", Uri.EscapeDataString(id));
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
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, (IEnumerable<string>) keyValuePair.Value);
        }
      }
      string _requestContent = (string) null;
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await ((HttpMessageInvoker) this.HttpClient).SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = (string) null;
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.InternalServerError)
      {
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", (object) statusCode));
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, (Exception) _ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, (object) _result);
      return _result;
    }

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
      string invocationId = (string) null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (deviceConfig), (object) deviceConfig);
        tracingParameters.Add(nameof (synapseSessionId), (object) synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), (object) cancellationToken);
        ServiceClientTracing.Enter(invocationId, (object) this, "ChangeDevice", (IDictionary<string, object>) tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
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
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, (IEnumerable<string>) keyValuePair.Value);
        }
      }
      string _requestContent = (string) null;
      if (deviceConfig != null)
      {
        _requestContent = SafeJsonConvert.SerializeObject((object) deviceConfig, this.SerializationSettings);
        _httpRequest.Content = (HttpContent) new StringContent(_requestContent, Encoding.UTF8);
        _httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
      }
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await ((HttpMessageInvoker) this.HttpClient).SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = (string) null;
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && (statusCode != HttpStatusCode.NotFound && statusCode != HttpStatusCode.NotAcceptable) && (statusCode != (HttpStatusCode) 422 && statusCode != HttpStatusCode.InternalServerError))
      {
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", (object) statusCode));
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, (Exception) _ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (statusCode == (HttpStatusCode) 422)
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, (object) _result);
      return _result;
    }

    public async Task<HttpOperationResponse<object>> GetAbonentsWithHttpMessagesAsync(
      string synapseSessionId,
      Dictionary<string, List<string>> customHeaders = null,
      CancellationToken cancellationToken = default)
    {
      string cannotBeNull = ValidationRules.CannotBeNull;
      if (synapseSessionId == null)
        throw new ValidationException(cannotBeNull, nameof (synapseSessionId));
      bool shouldTrace = ServiceClientTracing.IsEnabled;
      string invocationId = (string) null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (synapseSessionId), (object) synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), (object) cancellationToken);
        ServiceClientTracing.Enter(invocationId, (object) this, "GetAbonents", (IDictionary<string, object>) tracingParameters);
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
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, (IEnumerable<string>) keyValuePair.Value);
        }
      }
      string _requestContent = (string) null;
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await ((HttpMessageInvoker) this.HttpClient).SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = (string) null;
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && statusCode != HttpStatusCode.InternalServerError)
      {
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", (object) statusCode));
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, (Exception) _ex);
        _httpRequest.Dispose();
        if (_httpResponse != null)
          _httpResponse.Dispose();
        throw _ex;
      }
      HttpOperationResponse<object> _result = new HttpOperationResponse<object>();
      _result.Request = _httpRequest;
      _result.Response = _httpResponse;
      if (statusCode == HttpStatusCode.OK)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = (object) SafeJsonConvert.DeserializeObject<IList<Abonent>>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (statusCode == HttpStatusCode.Unauthorized)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = (object) SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (statusCode == HttpStatusCode.InternalServerError)
      {
        _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        try
        {
          _result.Body = (object) SafeJsonConvert.DeserializeObject<ProblemDetails>(_responseContent, this.DeserializationSettings);
        }
        catch (JsonException ex)
        {
          _httpRequest.Dispose();
          if (_httpResponse != null)
            _httpResponse.Dispose();
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, (object) _result);
      return _result;
    }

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
      string invocationId = (string) null;
      if (shouldTrace)
      {
        invocationId = ServiceClientTracing.NextInvocationId.ToString();
        Dictionary<string, object> tracingParameters = new Dictionary<string, object>();
        tracingParameters.Add(nameof (abonentConfig), (object) abonentConfig);
        tracingParameters.Add(nameof (synapseSessionId), (object) synapseSessionId);
        tracingParameters.Add(nameof (cancellationToken), (object) cancellationToken);
        ServiceClientTracing.Enter(invocationId, (object) this, "ChangeAbonent", (IDictionary<string, object>) tracingParameters);
      }
      string absoluteUri = this.BaseUri.AbsoluteUri;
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
          _httpRequest.Headers.TryAddWithoutValidation(keyValuePair.Key, (IEnumerable<string>) keyValuePair.Value);
        }
      }
      string _requestContent = (string) null;
      if (abonentConfig != null)
      {
        _requestContent = SafeJsonConvert.SerializeObject((object) abonentConfig, this.SerializationSettings);
        _httpRequest.Content = (HttpContent) new StringContent(_requestContent, Encoding.UTF8);
        _httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
      }
      if (shouldTrace)
        ServiceClientTracing.SendRequest(invocationId, _httpRequest);
      cancellationToken.ThrowIfCancellationRequested();
      HttpResponseMessage _httpResponse = await ((HttpMessageInvoker) this.HttpClient).SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
      if (shouldTrace)
        ServiceClientTracing.ReceiveResponse(invocationId, _httpResponse);
      HttpStatusCode statusCode = _httpResponse.StatusCode;
      cancellationToken.ThrowIfCancellationRequested();
      string _responseContent = (string) null;
      if (statusCode != HttpStatusCode.OK && statusCode != HttpStatusCode.Unauthorized && (statusCode != HttpStatusCode.NotFound && statusCode != (HttpStatusCode) 422) && statusCode != HttpStatusCode.InternalServerError)
      {
        HttpOperationException _ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", (object) statusCode));
        if (_httpResponse.Content != null)
          _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        else
          _responseContent = string.Empty;
        _ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
        _ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
        if (shouldTrace)
          ServiceClientTracing.Error(invocationId, (Exception) _ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (statusCode == (HttpStatusCode) 422)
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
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
          throw new SerializationException("Unable to deserialize the response.", _responseContent, (Exception) ex);
        }
      }
      if (shouldTrace)
        ServiceClientTracing.Exit(invocationId, (object) _result);
      return _result;
    }
  }
}
