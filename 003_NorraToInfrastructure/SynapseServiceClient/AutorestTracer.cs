/*
 * Sends AutoRest client tracing events to an ILogger at trace level, leaving out the traffic of
 * notification polling. Requests to /api/notify are not logged, and neither are entries into the
 * GetNotifyItems method or OK responses from that path whose content length is 2. Every other
 * request, response, error, configuration value, method entry and method exit is logged with its
 * invocation id. ReceiveResponse and ExitMethod share IsEmptyNotifyResponse, so both skip the same
 * responses.
 */
using System.Collections.Generic;
using Microsoft.Rest;
using System;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    class AutorestTracer : IServiceClientTracingInterceptor
    {
        private readonly ILogger<AutorestTracer> _logger;
        private const string NOTIFY_URL = "/api/notify";

        public AutorestTracer(ILogger<AutorestTracer> logger)
        {
            _logger = logger;
        }

        public void Information(string message)
        {
            _logger.LogTrace(message);
        }

        public void TraceError(string invocationId, Exception exception)
        {
            _logger.LogTrace("Exception in {0}: {1}", invocationId, exception);
        }

        public void ReceiveResponse(string invocationId, HttpResponseMessage response)
        {
            // Only the empty notify response is skipped. A notify response with another status or
            // content length is still logged in full.
            if (IsEmptyNotifyResponse(response)) { return; }

            var responseContent = response == null ? string.Empty : response.AsFormattedString();
            _logger.LogTrace("invocationId: {0}\r\nresponse: {1}", invocationId, responseContent);
        }

        public void SendRequest(string invocationId, HttpRequestMessage request)
        {
            // The whole absolute path must match exactly, so a request to a longer path under
            // /api/notify is still logged.
            if (request?.RequestUri?.AbsolutePath == NOTIFY_URL) { return; }

            var requestContent = request == null ? string.Empty : request.AsFormattedString();
            _logger.LogTrace("invocationId: {0}\r\nrequest: {1}", invocationId, requestContent);
        }

        public void Configuration(string source, string name, string value)
        {
            _logger.LogTrace("Configuration: source={0}, name={1}, value={2}", source, name, value);
        }

        public void EnterMethod(string invocationId, object instance, string method, IDictionary<string, object> parameters)
        {
            if (method == "GetNotifyItems") { return; }

            _logger.LogTrace("invocationId: {0}\r\ninstance: {1}\r\nmethod: {2}\r\nparameters: {3}", invocationId, instance, method, parameters.AsFormattedString());
        }

        public void ExitMethod(string invocationId, object returnValue)
        {
            // Unwraps the operation response so that the exit of a skipped notify call stays
            // silent too. Any other return value is logged through ToString.
            if (returnValue is HttpOperationResponse notifyResponse && IsEmptyNotifyResponse(notifyResponse.Response))
            {
                return;
            }
            var returnValueString = returnValue == null ? string.Empty : returnValue.ToString();
            _logger.LogTrace("Exit with invocation id {0}, the return value is {1}", invocationId, returnValueString);
        }

        private bool IsEmptyNotifyResponse(HttpResponseMessage response)
        {
            // Example: a 200 reply to /api/notify with Content-Length 2 counts as empty. The same
            // reply with length 5, or with status 204, does not. A missing length compares as
            // false.
            return response?.RequestMessage?.RequestUri?.AbsolutePath == NOTIFY_URL &&
                   response.StatusCode == HttpStatusCode.OK &&
                   response.Content?.Headers.ContentLength == 2;
        }
    }
}
