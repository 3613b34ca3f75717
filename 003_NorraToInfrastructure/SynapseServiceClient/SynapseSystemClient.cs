/*
 * Wraps HTTP calls to the two redundancy servers, A and B, that read and write redundancy config,
 * state and params and read the server version. Each public method picks a relative path and an
 * HTTP verb and passes them to SendAsync. SendAsync picks the base URL by role, sends any body as
 * JSON and returns either an error string or the body deserialized into a data model. The public
 * methods then turn data models into domain models with ToModel. A null error means success, and
 * the settings object is the only state the calls share.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Domain.Models.Redundancy.Enums;
using NorraTo.Infrastructure.SynapseServiceClient.Models.Redundancy;
using RedundancyConfig = NorraTo.Domain.Models.Redundancy.RedundancyConfig;
using RedundancyParams = NorraTo.Domain.Models.Redundancy.RedundancyParams;
using RedundancyState = NorraTo.Domain.Models.Redundancy.RedundancyState;
using ServerVersion = NorraTo.Domain.Models.Redundancy.ServerVersion;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Системные вызовы (резервирование, версия) к серверам A и B. Ошибка null - успех
    /// </summary>
    public class SynapseSystemClient : ISynapseSystemClient
    {
        /// <summary>
        /// Supplies the base URLs of server A and server B, read again on every call.
        /// </summary>
        private readonly SynapseClientSettings _synapseClientSettings;

        public SynapseSystemClient(SynapseClientSettings synapseClientSettings)
        {
            _synapseClientSettings = synapseClientSettings;
        }

        /// <summary>
        /// On error the data model is default (null), so the ?. leaves the returned config null as
        /// well.
        /// </summary>
        public async Task<(string error, RedundancyConfig config)> GetConfig(RedundancyRole server)
        {
            var (error, config) = await SendAsync<Models.Redundancy.RedundancyConfig>(server, HttpMethod.Get, "api/redundancy/config", null);
            return (error, config?.ToModel());
        }

        public async Task<(string error, RedundancyState state)> GetState(RedundancyRole server)
        {
            var (error, state) = await SendAsync<Models.Redundancy.RedundancyState>(server, HttpMethod.Get, "api/redundancy/state", null);
            return (error, state?.ToModel());
        }

        public async Task<string> PutRedundancyParams(RedundancyRole server, RedundancyParams redundancyParams)
        {
            // The type argument object means the response body is deserialized and then dropped;
            // only the error string reaches the caller.
            return (await SendAsync<object>(server, HttpMethod.Put, "api/redundancy/params", redundancyParams.ToDataModel())).error;
        }

        public async Task<string> PutRedundancyConfig(RedundancyRole server, RedundancyConfig config)
        {
            return (await SendAsync<object>(server, HttpMethod.Put, "api/redundancy/config", config.ToDataModel())).error;
        }

        public async Task<(string error, ServerVersion version)> GetServerVersion(RedundancyRole server)
        {
            var (error, version) = await SendAsync<Models.ServerVersion>(server, HttpMethod.Get, "api/version", null);
            return (error, version?.ToModel());
        }

        private async Task<(string error, T result)> SendAsync<T>(RedundancyRole server, HttpMethod method, string path, object content)
        {
            // Any role other than A is sent to server B's URL.
            var url = server == RedundancyRole.A ? _synapseClientSettings.RedundancyServerAUrl : _synapseClientSettings.RedundancyServerBUrl;
            try
            {
                using (var httpClient = new HttpClient())
                using (var request = new HttpRequestMessage(method, new Uri(new Uri(url.TrimEnd('/') + "/"), path)))
                {
                    // GET calls pass null content, so no body or content type is sent for them.
                    if (content != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                    }
                    using (var response = await httpClient.SendAsync(request))
                    {
                        // The body is read before the status check because both the error path and
                        // the success path need it.
                        var body = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorResponse error = null;
                            try
                            {
                                // A body that is not valid JSON throws JsonException, which is
                                // swallowed so the fallback below is used instead.
                                error = JsonConvert.DeserializeObject<ErrorResponse>(body);
                            }
                            catch (JsonException)
                            {
                            }
                            // The fallback error is built from the reason phrase, the numeric
                            // status code and the raw body, e.g. Title "Not Found", Status 404.
                            error = error ?? new ErrorResponse { Title = response.ReasonPhrase, Status = (int)response.StatusCode, Detail = body };
                            // The caller receives the text of the domain error model, not the
                            // ErrorResponse object.
                            return (error.ToModel().ToString(), default);
                        }
                        return (null, JsonConvert.DeserializeObject<T>(body));
                    }
                }
            }
            catch (HttpRequestException e)
            {
                // Only HttpRequestException becomes an error string; exceptions from building the
                // Uri or from deserializing a successful body reach the caller.
                return (e.Message, default);
            }
        }
    }
}
