/*
 * Implements the application's Synapse service on top of a generated HTTP API client. LoginAsync
 * obtains a session id and keeps it in _sessionId, and nearly every later call sends that id to
 * the server. Each public method builds a fresh API client through CreateServerAPIClient, maps
 * domain objects to API models where needed, and forwards the call. GetInitialState pulls the
 * whole server snapshot one request at a time and maps it into domain objects, resolving abonent
 * ids against the devices it has already mapped. GetNotifications turns polled server
 * notifications into application notifications. LoginAsync must succeed before the other
 * session-checked calls can work, and LogoutAsync clears the session again.
 */
using System.Linq;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    public class SynapseClient : NorraTo.Application.Services.SynapseService.ISynapseService
    {
        private readonly SynapseClientSettings _synapseClientSettings;
        /// <summary>
        /// Holds the session id. LoginAsync sets it only after the server returns one, and
        /// LogoutAsync sets it back to null only after the server call completes. While it is null
        /// or empty, CreateServerAPIClient(true) throws, so every session-checked method fails
        /// before any request is sent.
        /// </summary>
        private string _sessionId;
        private Microsoft.Rest.TransientFaultHandling.ITransientErrorDetectionStrategy _transientErrorDetectionStrategy;

        public SynapseClient(SynapseClientSettings synapseClientSettings, Microsoft.Rest.TransientFaultHandling.ITransientErrorDetectionStrategy transientErrorDetectionStrategy)
        {
            _synapseClientSettings = synapseClientSettings;
            _transientErrorDetectionStrategy = transientErrorDetectionStrategy;
        }

        /// <summary>
        /// Builds a new SynapseServerAPI on each call instead of reusing one. The base URI comes
        /// from settings, so a relative or malformed Url makes the Uri constructor throw here.
        /// NotifyConverter is added to the deserialization converters, and responses are read
        /// through it.
        /// </summary>
        private ISynapseServerAPI CreateServerAPIClient(bool checkSessionId = true)
        {
            // Only LoginAsync and ShutdownProxyAsync pass false, because they must be able to
            // build a client when no session exists.
            if (checkSessionId && string.IsNullOrEmpty(_sessionId))
            {
                throw new System.Exception("Клиент не авторизован для работы с Synapse API");
            }

            // The handler array is empty, so requests go through the client's default pipeline
            // with no extra delegating handlers.
            var result = new SynapseServerAPI(new System.Net.Http.DelegatingHandler[] { })
            {
                BaseUri = new System.Uri(_synapseClientSettings.Url),
                DeserializationSettings = { Converters = { new NotifyConverter() } }
            };
            return result;
        }

        /// <summary>
        /// Logs in, stores the new session, and then fetches the logged-in user with that session.
        /// If the second request fails, the session stays stored even though no user is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<global::NorraTo.Domain.Models.User> LoginAsync(string login, string password, string workstationId)
        {
            // The session check is skipped because no session exists yet at login time.
            var client = CreateServerAPIClient(false);
            try
            {
                var sessionId = await client.LoginAsync(new NorraTo.Infrastructure.SynapseServiceClient.Models.LoginParams
                {
                    Login = login,
                    Password = password,
                    WorkstationId = workstationId
                });
                // This is assigned only after the login request succeeds. A failed login leaves
                // any earlier session id in place.
                _sessionId = sessionId;
            }
            catch (NorraTo.Application.Exceptions.SynapseCallErrorException e)
            {
                // Three HTTP statuses become new BadData exceptions carrying a user-facing message
                // and no inner exception: 404 becomes "user not found", 406 a license restriction,
                // and 422 bad credentials. Any other status reaches the bare throw, which rethrows
                // the original exception with its stack intact.
                if (e.HttpStatusCode == 404)
                {
                    throw new NorraTo.Application.Exceptions.SynapseCallErrorException("Пользователь не найден", null, NorraTo.Application.Exceptions.SynapseCallErrorException.RequestProcessProblem.BadData);
                }
                else if (e.HttpStatusCode == 406)
                {
                    throw new NorraTo.Application.Exceptions.SynapseCallErrorException("Невозможно войти в систему из-за ограничений лицензии", null, NorraTo.Application.Exceptions.SynapseCallErrorException.RequestProcessProblem.BadData);
                }
                else if (e.HttpStatusCode == 422)
                {
                    throw new NorraTo.Application.Exceptions.SynapseCallErrorException("Некорректный логин/пароль", null, NorraTo.Application.Exceptions.SynapseCallErrorException.RequestProcessProblem.BadData);
                }
                throw;
            }
            var user = await client.GetCurrentUserAsync(_sessionId);
            return Mappers.ToDomain(user);
        }

        public async System.Threading.Tasks.Task LogoutAsync()
        {
            // The session is checked first, so calling logout when not logged in throws before any
            // request is sent.
            var client = CreateServerAPIClient(true);

            await client.LogoutAsync(_sessionId);
            // This is cleared only after the server call completes, so a failed logout leaves the
            // client still holding the session.
            _sessionId = null;
        }

        /// <summary>
        /// Requests run one after another, in this order: devices, groups, users, layouts,
        /// connections, user settings, mixer config, intercom groups, then each layout, PFL config,
        /// server config and intercom abonents. Every list result except intercom abonents is
        /// replaced by an empty list when the server returns null, so a missing collection yields
        /// an empty domain list rather than an exception.
        /// </summary>
        public async System.Threading.Tasks.Task<NorraTo.Application.Services.SynapseService.InitialStateResult> GetInitialState()
        {
            var result = new NorraTo.Application.Services.SynapseService.InitialStateResult();
            var client = CreateServerAPIClient(true);
            var devices = await client.GetDevicesAsync(_sessionId);
            devices = devices ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.Device>();

            var groups = await client.GetGroupsAsync(_sessionId);
            groups = groups ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.Group>();

            var users = await client.GetUsersAsync(_sessionId);
            users = users ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.User>();

            var layoutsInfo = await client.GetLayoutsAsync(_sessionId);
            layoutsInfo = layoutsInfo ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.LayoutInfo>();

            var connections = await client.GetConnectionsAsync(_sessionId);
            connections = connections ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.Connection>();

            var userSettings = await client.GetCurrentUserSettingsAsync(_sessionId);
            userSettings = userSettings ?? new NorraTo.Infrastructure.SynapseServiceClient.Models.UserSettings();

            // The mixer config is not given a default. A null config leaves
            // ControllerToneFrequency null through the ?. access further down.
            var mixerConfig = await client.GetMixerConfigAsync(_sessionId);

            var intercomGroups = await client.GetSynIntercomGroupsAsync(_sessionId);
            intercomGroups = intercomGroups ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroup>();

            // The order here matters. Groups are mapped first because device mapping receives
            // result.Groups. Devices come before boards, connections and the PFL step, because
            // those resolve abonent ids against result.Devices.
            result.Groups = groups.Select(x => Mappers.ToDomain(x)).ToList();
            result.Devices = devices.Select(x => Mappers.ToDomain(x, result.Groups)).ToList();
            result.Users = users.Select(x => Mappers.ToDomain(x)).ToList();
            result.Boards = new System.Collections.Generic.List<NorraTo.Domain.Models.OperatorBoard>();
            result.UserSettings = Mappers.ToDomain(userSettings);
            result.ControllerToneFrequency = mixerConfig?.Sine2Freq;
            // Passes the active session id into the domain model so callers can reach it from the
            // result.
            result.ActiveUserParams = new NorraTo.Domain.Models.ActiveUserParams(_sessionId);
            // Each layout listed by GetLayoutsAsync is fetched in full with its own request, so N
            // layouts cost N extra round trips. Each is mapped against the already-mapped devices.
            foreach (var layoutInfo in layoutsInfo)
            {
                var layout = await client.GetLayoutAsync(layoutInfo.Id, _sessionId);
                result.Boards.Add(Mappers.ToDomain(layout, result.Devices));
            }
            foreach (var conn in connections)
            {
                // A connection with a missing or empty DateCreated keeps default(DateTime).
                System.DateTime dateCreated = default(System.DateTime);
                if (conn != null && !string.IsNullOrEmpty(conn.DateCreated))
                {
                    // The text must match this exact pattern, with a four-digit year, slashes,
                    // 24-hour time and three-digit milliseconds, read with the invariant culture.
                    // Any other shape throws FormatException, which aborts the whole of
                    // GetInitialState.
                    dateCreated = System.DateTime.ParseExact(conn.DateCreated, "yyyy/MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Each abonent id, and the master id when it is not empty, is resolved through
                // GetDomainAbonent. One unknown id therefore throws and stops the snapshot.
                var connection = NorraTo.Domain.Models.Communication.CreateCommunication(conn.Id,
                    string.IsNullOrEmpty(conn.MasterAbonent) ? null : GetDomainAbonent(conn.MasterAbonent, result.Devices),
                    conn.Abonents.Select(x => GetDomainAbonent(x, result.Devices)).ToList(),
                    dateCreated,
                    conn.UserCreated);

                // Only an explicit true blocks the connection. Both false and null leave it
                // unblocked.
                connection.ChangeIsBlocked(conn.Blocked == true);
            }
            var pflConfig = await client.GetPflAsync(_sessionId);
            // The operator mode is applied only when the PFL config exists and names an abonent.
            // That abonent must exist among the mapped devices, or GetDomainAbonent throws.
            if (!string.IsNullOrEmpty(pflConfig?.AbonentId))
            {
                var abonent = GetDomainAbonent(pflConfig.AbonentId, result.Devices);
                abonent.ChangeOperatorMode(Mappers.ToDomainOperatorToAbonentMode(pflConfig.PflType));
            }

            var serverConfig = await client.GetServerConfigAsync(_sessionId);
            // A null server config is replaced by a default-constructed one before mapping.
            serverConfig = serverConfig ?? new NorraTo.Infrastructure.SynapseServiceClient.Models.ServerConfig();
            result.ServerConfig = Mappers.ToDomain(serverConfig);

            var intercomAbonents = await client.GetIntercomAbonentsAsync(_sessionId);
            result.IntercomAbonents = intercomAbonents.Select(a => Mappers.ToDomain(a)).ToList();
            result.IntercomGroups = intercomGroups.Select(x => Mappers.ToDomain(x)).ToList();

            return result;
        }

        /// <summary>
        /// Flattens the abonents of all devices in device order and returns the first whose Id
        /// equals id, using ordinal string equality. For example, with device A holding a1 and a2
        /// and device B holding b1, the id "b1" returns B's b1. If two devices share an abonent id,
        /// the first match wins. If nothing matches, it throws. The device half of the anonymous
        /// pair is carried along but not used.
        /// </summary>
        private NorraTo.Domain.Models.Abonent GetDomainAbonent(string id, System.Collections.Generic.List<NorraTo.Domain.Models.Device> devices)
        {
            var abonent = devices.SelectMany(dev => dev.Abonents, (dev, abn) => new { dev, abn }).Where(a => a.abn.Id == id).Select(a => a.abn).FirstOrDefault();
            if (abonent == null)
            {
                throw new System.Exception($"Не найден абонент с идентификатором {id}");
            }
            return abonent;
        }

        /// <summary>
        /// Fetches pending notifications using the caller's cancellation token, and treats a null
        /// list as empty. Only conversion failures are wrapped here. Errors from the request itself
        /// propagate as the API client throws them.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<NorraTo.Application.Services.SynapseService.NotifyBase>> GetNotifications(System.Threading.CancellationToken cancellationToken)
        {
            var client = CreateServerAPIClient(true);

            var notifications = await client.GetNotifyItemsAsync(_sessionId, cancellationToken);
            notifications = notifications ?? new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.Notify>();
            try
            {
                return ConvertToApplication(notifications);
            }
            catch (System.Exception e)
            {
                // Any conversion error, including an unknown notification type, is rethrown as a
                // BadResponse SynapseCallErrorException with the original exception kept as the
                // inner exception.
                throw new NorraTo.Application.Exceptions.SynapseCallErrorException(e.Message, e, NorraTo.Application.Exceptions.SynapseCallErrorException.RequestProcessProblem.BadResponse);
            }
        }

        /// <summary>
        /// Most notification types are mapped one-to-one and appended in arrival order.
        /// Device-change and abonent notifications are collected instead and appended at the end,
        /// each type as a single aggregate. For example, [DeviceChange d1, GroupCreate g,
        /// DeviceChange d2, Abonent a] becomes [GroupCreate g, DeviceListChanged(d1, d2),
        /// DeviceAbonentsListChanged(a)].
        /// </summary>
        private System.Collections.Generic.List<NorraTo.Application.Services.SynapseService.NotifyBase> ConvertToApplication(System.Collections.Generic.IList<NorraTo.Infrastructure.SynapseServiceClient.Models.Notify> notifications)
        {
            var result = new System.Collections.Generic.List<NorraTo.Application.Services.SynapseService.NotifyBase>();

            var deviceChangeNotification = new System.Collections.Generic.List<NorraTo.Application.Services.SynapseService.NotifyDeviceChanged>();
            var abonentChangeNotification = new System.Collections.Generic.List<NorraTo.Application.Services.SynapseService.NotifyAbonentChanged>();

            foreach (var notify in notifications)
            {
                switch (notify)
                {
                    case NorraTo.Infrastructure.SynapseServiceClient.Models.AbonentNotify abn:
                        abonentChangeNotification.Add(Mappers.ToApplication(abn));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.DeviceCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.DeviceChangeNotify n:
                        deviceChangeNotification.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.DeviceDeletedNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.GroupCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.GroupChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.GroupDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.LayoutCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.LayoutChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.LayoutDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.ConnectionCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.ConnectionDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.ConnectionChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.UserCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.UserDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.UserChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomAbonentDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomAbonentCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomAbonentChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    // Session data notifications are matched so they don't fall into default, but
                    // they produce nothing.
                    case NorraTo.Infrastructure.SynapseServiceClient.Models.SessionDataNotify n:
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.MixerConfigChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupCreateNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupDeleteNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    case NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupChangeNotify n:
                        result.Add(Mappers.ToApplication(n));
                        break;

                    default:
                        // Type patterns never match null, so a null element also lands here, and
                        // GetType then throws NullReferenceException. GetNotifications wraps
                        // either exception as BadResponse.
                        throw new System.Exception($"dev. Неожиданный тип уведомления: {notify.GetType()}");
                }
            }

            // Aggregates are added only when non-empty, so callers never receive an empty list
            // notification. The device list always comes before the abonent list.
            if (deviceChangeNotification.Count > 0)
            {
                result.Add(new NorraTo.Application.Services.SynapseService.NotifyDeviceListChanged(deviceChangeNotification));
            }
            if (abonentChangeNotification.Count > 0)
            {
                result.Add(new NorraTo.Application.Services.SynapseService.NotifyDeviceAbonentsListChanged(abonentChangeNotification));
            }

            return result;
        }

        public async System.Threading.Tasks.Task ResetDevice(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.ResetDeviceAsync(id, _sessionId);
        }

        /// <summary>
        /// Only Id, Title, Comment, Enabled and OrderNum are sent. Other device properties, such as
        /// its abonents, are changed through other calls.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateDevice(NorraTo.Domain.Models.Device device)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.DeviceConfig
            {
                Id = device.Id,
                Title = device.Title,
                Comment = device.Comment,
                Enabled = device.Enabled,
                OrderNum = device.OrderNumber,
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeDeviceAsync(model, _sessionId);
        }

        /// <summary>
        /// Returns the id string the server assigns to the new group. A null color is passed
        /// through unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CreateGroup(string name, int? color)
        {
            var group = new NorraTo.Infrastructure.SynapseServiceClient.Models.Group
            {
                Name = name,
                Color = color
            };
            var client = CreateServerAPIClient(true);

            return await client.CreateGroupAsync(group, _sessionId);
        }

        public async System.Threading.Tasks.Task UpdateGroup(NorraTo.Domain.Models.Group group)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.Group
            {
                Id = group.Id,
                Name = group.Name,
                Color = group.Color
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeGroupAsync(model, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteGroup(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.DeleteGroupAsync(id, _sessionId);
        }

        /// <summary>
        /// Sends the full abonent model. abonent.Device and abonent.SynIntercomAbonents are
        /// dereferenced, so both must be non-null. A null Group is allowed and sends a null
        /// GroupId.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateAbonent(NorraTo.Domain.Models.Abonent abonent)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.Abonent
            {
                Id = abonent.Id,
                DeviceId = abonent.Device.Id,
                GroupId = abonent.Group?.Id,
                Role = Mappers.ToApiAbonentMode(abonent.Mode),
                Title = abonent.Title,
                Alias = abonent.Alias,
                Comment = abonent.Comment,
                OrderNum = abonent.OrderNumber,
                AudioIoNum = abonent.Port,
                Available = abonent.Available,
                ShowAlias = abonent.ShowAlias,
                ShowGroup = abonent.ShowGroup,
                TestMode = Mappers.ToApiTestMode(abonent.TestMode),
                InGain = abonent.InGain,
                OutGain = abonent.OutGain,
                EnableLogging = abonent.IsLoggingEnabled,
                SynIntercomAbonents = new System.Collections.Generic.List<NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomAbonent>(
                    abonent.SynIntercomAbonents.Select(x => Mappers.ToApiSynIntercomAbonent(x)))
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeAbonentAsync(model, _sessionId);
        }

        /// <summary>
        /// Info.Id is cleared so the server assigns the id, which this method returns. This relies
        /// on Mappers.ToApi producing a model with a non-null Info.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CreateBoard(NorraTo.Domain.Models.OperatorBoard board)
        {
            var model = Mappers.ToApi(board);
            model.Info.Id = null;
            var client = CreateServerAPIClient(true);

            return await client.CreateLayoutAsync(model, _sessionId);
        }

        /// <summary>
        /// Unlike CreateBoard, this keeps the mapped Info.Id so the server can identify which
        /// layout to change.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateBoard(NorraTo.Domain.Models.OperatorBoard board)
        {
            var model = Mappers.ToApi(board);
            var client = CreateServerAPIClient(true);

            await client.ChangeLayoutAsync(model, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteBoard(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.DeleteLayoutAsync(id, _sessionId);
        }

        /// <summary>
        /// Starts and stops monitoring through the same endpoint and differ only in Enabled.
        /// Stopping has to send the same ip and port that were used to start.
        /// </summary>
        public async System.Threading.Tasks.Task StartAbonentSignalMonitoring(string ip, int port)
        {
            var client = CreateServerAPIClient(true);

            await client.SetVuAsync(new NorraTo.Infrastructure.SynapseServiceClient.Models.VuConfig
            {
                Enabled = true,
                Port = port,
                Ip = ip
            }, _sessionId);
        }

        public async System.Threading.Tasks.Task StopAbonentSignalMonitoring(string ip, int port)
        {
            var client = CreateServerAPIClient(true);

            await client.SetVuAsync(new NorraTo.Infrastructure.SynapseServiceClient.Models.VuConfig
            {
                Enabled = false,
                Port = port,
                Ip = ip
            }, _sessionId);
        }

        /// <summary>
        /// Only the abonent ids are sent. masterAbonent is already an id and is passed through as
        /// given. The method returns the server-assigned connection id.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CreateConnection(System.Collections.Generic.List<NorraTo.Domain.Models.Abonent> abonents, string masterAbonent)
        {
            var connection = new NorraTo.Infrastructure.SynapseServiceClient.Models.Connection
            {
                Abonents = abonents.Select(x => x.Id).ToList(),
                MasterAbonent = masterAbonent
            };
            var client = CreateServerAPIClient(true);

            return await client.CreateConnectionAsync(connection, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteConnection(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.DeleteConnectionAsync(id, _sessionId);
        }

        /// <summary>
        /// Writes the PFL config and then reads it back. It succeeds only if the server reports the
        /// same abonent id and the same mapped PFL type. Otherwise it throws BadResponse, so a
        /// write that the server silently ignores is still reported as a failure.
        /// </summary>
        public async System.Threading.Tasks.Task ChangeOperatorMode(string abonentId, NorraTo.Domain.Models.OperatorToAbonentMode mode)
        {
            var client = CreateServerAPIClient(true);

            await client.SetPflAsync(new NorraTo.Infrastructure.SynapseServiceClient.Models.PflConfig
            {
                AbonentId = abonentId,
                PflType = Mappers.ToApi(mode)
            }, _sessionId);

            var pflConfig = await client.GetPflAsync(_sessionId);
            if (pflConfig?.AbonentId == abonentId && pflConfig?.PflType == Mappers.ToApi(mode))
            {
                return;
            }
            else
            {
                throw new NorraTo.Application.Exceptions.SynapseCallErrorException("Режим работы оператора с абонентом не был изменен", null, NorraTo.Application.Exceptions.SynapseCallErrorException.RequestProcessProblem.BadResponse);
            }
        }

        public async System.Threading.Tasks.Task LockConnection(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.BlockConnectionAsync(id, _sessionId);
        }

        public async System.Threading.Tasks.Task UnLockConnection(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.UnBlockConnectionAsync(id, _sessionId);
        }

        /// <summary>
        /// The role is sent as the enum member's name via ToString, so renaming a UserRole member
        /// changes the value the server receives.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CreateUser(string login, string password, NorraTo.Domain.Models.UserRole role)
        {
            var user = new NorraTo.Infrastructure.SynapseServiceClient.Models.User
            {
                Name = login,
                Password = password,
                Role = role.ToString()
            };
            var client = CreateServerAPIClient(true);

            return await client.CreateUserAsync(user, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteUser(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.DeleteUserAsync(id, _sessionId);
        }

        /// <summary>
        /// Password is sent along with the rest of the model, so the server receives whatever the
        /// domain user currently holds.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateUser(NorraTo.Domain.Models.User user)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.User
            {
                Id = user.Id,
                Name = user.Login,
                Password = user.Password,
                Role = user.Role.ToString(),
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeUserAsync(model, _sessionId);
        }

        /// <summary>
        /// The three intercom event methods differ only in the CallEvent string, here "Call". The
        /// HTTP response wrapper returned by the call is awaited and then discarded.
        /// </summary>
        public async System.Threading.Tasks.Task CreateIntercomConnection(string abonentId)
        {
            var client = CreateServerAPIClient(true);
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomEvent
            {
                Id = abonentId,
                CallEvent = "Call"
            };
            await client.SetIntercomEventWithHttpMessagesAsync(model, _sessionId);
        }

        public async System.Threading.Tasks.Task HangIntercomConnection(string abonentId)
        {
            var client = CreateServerAPIClient(true);
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomEvent
            {
                Id = abonentId,
                CallEvent = "HangUp"
            };
            await client.SetIntercomEventWithHttpMessagesAsync(model, _sessionId);
        }

        /// <summary>
        /// "HangUpAll" is sent without an Id because it targets every intercom connection.
        /// </summary>
        public async System.Threading.Tasks.Task HangAllIntercomConnections()
        {
            var client = CreateServerAPIClient(true);
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.IntercomEvent
            {
                CallEvent = "HangUpAll"
            };
            await client.SetIntercomEventWithHttpMessagesAsync(model, _sessionId);
        }

        /// <summary>
        /// Sends the requested tone on/off state straight to the server.
        /// </summary>
        public async System.Threading.Tasks.Task IntercomTurnTone(bool tone_state)
        {
            var client = CreateServerAPIClient(true);
            await client.SetIntercomToneWithHttpMessagesAsync(tone_state, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteDevice(string id)
        {
            var client = CreateServerAPIClient(true);
            await client.DeleteDeviceAsync(id, _sessionId);
        }

        /// <summary>
        /// Returns null before a successful login and after a logout.
        /// </summary>
        public string GetCurrentSessionId()
        {
            return _sessionId;
        }

        /// <summary>
        /// Passes the file path and the target device ids to the server unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateDeviceVersion(string filePath, System.Collections.Generic.List<string> devices)
        {
            var client = CreateServerAPIClient(true);
            await client.UpdateDeviceVersionAsync(filePath, devices, _sessionId);
        }

        /// <summary>
        /// Sends a plain GET to the configured base URL outside the generated client and without a
        /// session. Any HTTP response counts as available, since GetAsync does not throw on error
        /// status codes. Only an HttpRequestException whose inner WebException reports
        /// ConnectFailure returns false. Other HttpRequestExceptions return true, and exceptions of
        /// any other type, such as a timeout cancellation, propagate to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckIsServerAvaliable()
        {
            try
            {
                var url = _synapseClientSettings.Url;
                var httpClient = new System.Net.Http.HttpClient();

                await httpClient.GetAsync(url);

                return true;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                var webException = ex.InnerException as System.Net.WebException;
                if (webException != null &&
                    webException.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Builds the client without the session check and sends _sessionId as it stands, which may
        /// be null.
        /// </summary>
        public async System.Threading.Tasks.Task ShutdownProxyAsync()
        {
            var client = CreateServerAPIClient(false);

            await client.ShutdownProxyAsync(_sessionId);
        }

        /// <summary>
        /// The model carries only Sine2Freq. GetInitialState reads the same field back into
        /// ControllerToneFrequency.
        /// </summary>
        public async System.Threading.Tasks.Task SetToneFrequency(int frequency)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.MixerConfig
            {
                Sine2Freq = frequency
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeMixerConfigAsync(model, _sessionId);
        }

        /// <summary>
        /// Each domain member is sent as an API pair of its abonent id and mapped type. The method
        /// returns the new group's server-assigned id.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CreateIntercomGroup(string name, string description, System.Collections.Generic.List<NorraTo.Domain.Models.SynIntercomGroupAbonent> abonents)
        {
            var config = new NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroup
            {
                Name = name,
                Description = description,
                Abonents = abonents.Select(x => new NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupAbonent(x.AbonentId, Mappers.ToApi(x.Type))).ToList()
            };
            var client = CreateServerAPIClient(true);

            return await client.CreateSynIntercomGroupAsync(config, _sessionId);
        }

        /// <summary>
        /// Sends the same shape as CreateIntercomGroup plus the existing Id, and replaces the
        /// group's member list with the one given.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateIntercomGroup(NorraTo.Domain.Models.SynIntercomGroup group)
        {
            var model = new NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroup
            {
                Id = group.Id,
                Name = group.Name,
                Description = group.Description,
                Abonents = group.Abonents.Select(x => new NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupAbonent(x.AbonentId, Mappers.ToApi(x.Type))).ToList()
            };
            var client = CreateServerAPIClient(true);

            await client.ChangeSynIntercomGroupAsync(model, _sessionId);
        }

        public async System.Threading.Tasks.Task DeleteIntercomGroup(string id)
        {
            var client = CreateServerAPIClient(true);

            await client.DeleteSynIntercomGroupAsync(id, _sessionId);
        }

        /// <summary>
        /// Fetches the server's license data for the current session and maps it to the domain
        /// License.
        /// </summary>
        public async System.Threading.Tasks.Task<global::NorraTo.Domain.Models.License> GetLicenseInfo()
        {
            var client = CreateServerAPIClient(true);
            var license_info = await client.GetLicenseInfoAsync(_sessionId);
            return Mappers.ToDomain(license_info);
        }
    }
}
