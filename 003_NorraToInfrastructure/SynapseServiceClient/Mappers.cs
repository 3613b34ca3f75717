/*
 * Converts the Synapse service's wire models into domain objects and application-layer
 * notifications. It also converts a few domain values back into wire form: board layouts, abonent
 * modes, test modes and intercom abonent types. Enum-like values travel as strings and are matched
 * by exact, case-sensitive switch cases that throw a plain Exception on anything unlisted. Device
 * mapping looks up each abonent's group in a caller-supplied group list, and layout mapping looks
 * up abonent ids in mapped devices, so groups are needed before devices and devices before
 * layouts. Notification mappers use null-conditional access, so a missing payload becomes null or
 * default fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorraTo.Domain.Models;
using Device = NorraTo.Domain.Models.Device;
using Abonent = NorraTo.Domain.Models.Abonent;
using User = NorraTo.Domain.Models.User;
using IntercomAbonent = NorraTo.Domain.Models.IntercomAbonent;
using IntercomAbonentType = NorraTo.Domain.Models.IntercomAbonentType;
using SynIntercomGroup = NorraTo.Domain.Models.SynIntercomGroup;
using UserRole = NorraTo.Domain.Models.UserRole;
using OperatorBoard = NorraTo.Domain.Models.OperatorBoard;
using Group = NorraTo.Domain.Models.Group;
using SynIntercomGroupAbonent = NorraTo.Infrastructure.SynapseServiceClient.Models.SynIntercomGroupAbonent;
using SynIntercomAbonent = NorraTo.Domain.Models.SynIntercomAbonent;
using ProblemDetails = NorraTo.Application.Services.SynapseService.ProblemDetails;
using SessionRtpQueueParams = NorraTo.Domain.Models.SessionRtpQueueParams;
using NotifyDeviceCreated = NorraTo.Application.Services.SynapseService.NotifyDeviceCreated;
using NotifyDeviceChanged = NorraTo.Application.Services.SynapseService.NotifyDeviceChanged;
using NotifyDeviceDeleted = NorraTo.Application.Services.SynapseService.NotifyDeviceDeleted;
using NotifyFrequencyChanged = NorraTo.Application.Services.SynapseService.NotifyFrequencyChanged;
using NotifyAbonentChanged = NorraTo.Application.Services.SynapseService.NotifyAbonentChanged;
using NotifyGroupCreated = NorraTo.Application.Services.SynapseService.NotifyGroupCreated;
using NotifyGroupChanged = NorraTo.Application.Services.SynapseService.NotifyGroupChanged;
using NotifyGroupDeleted = NorraTo.Application.Services.SynapseService.NotifyGroupDeleted;
using NotifyBoardCreated = NorraTo.Application.Services.SynapseService.NotifyBoardCreated;
using NotifyBoardUpdated = NorraTo.Application.Services.SynapseService.NotifyBoardUpdated;
using NotifyBoardDeleted = NorraTo.Application.Services.SynapseService.NotifyBoardDeleted;
using NotifyConnectionCreated = NorraTo.Application.Services.SynapseService.NotifyConnectionCreated;
using NotifyConnectionDeleted = NorraTo.Application.Services.SynapseService.NotifyConnectionDeleted;
using NotifyConnectionChanged = NorraTo.Application.Services.SynapseService.NotifyConnectionChanged;
using NotifyUserCreated = NorraTo.Application.Services.SynapseService.NotifyUserCreated;
using NotifyUserChanged = NorraTo.Application.Services.SynapseService.NotifyUserChanged;
using NotifyUserDeleted = NorraTo.Application.Services.SynapseService.NotifyUserDeleted;
using NotifyIntercomAbonentChanged = NorraTo.Application.Services.SynapseService.NotifyIntercomAbonentChanged;
using NotifyIntercomAbonentDeleted = NorraTo.Application.Services.SynapseService.NotifyIntercomAbonentDeleted;
using NotifyIntercomAbonentCreated = NorraTo.Application.Services.SynapseService.NotifyIntercomAbonentCreated;
using MixerConfig = NorraTo.Infrastructure.SynapseServiceClient.Models.MixerConfig;
using DeviceTypes = NorraTo.Domain.Models.DeviceTypes;
using NotifySynIntercomGroupDelete = NorraTo.Application.Services.SynapseService.NotifySynIntercomGroupDelete;
using NotifySynIntercomGroupCreate = NorraTo.Application.Services.SynapseService.NotifySynIntercomGroupCreate;
using NotifySynIntercomGroupChange = NorraTo.Application.Services.SynapseService.NotifySynIntercomGroupChange;
using License = NorraTo.Domain.Models.License;
using LicenseInfoItem = NorraTo.Domain.Models.LicenseInfoItem;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
    /// <summary>
    /// Has no fields, so the conversions share no state. The one side effect is in the two
    /// layout-notification mappers, which clear AbonentIds on the model they receive.
    /// </summary>
    public static class Mappers
    {
        public static Device ToDomain(this Models.Device device, IList<Group> groups)
        {
            var domainDevice = new Device(device.Id, device.Title, device.Comment, device.Enabled ?? false, device.State.ToDomainDeviceState(), device.OrderNum ?? 0, device.IpAddr, device.IpAddr2, device.BuildVersion, device.HardwareFirmware, device.FrontPanelFirmware, device.ConnectionStateA1.ToDomainDeviceState(),
                device.ConnectionStateA2.ToDomainDeviceState(), device.ConnectionStateB1.ToDomainDeviceState(), device.ConnectionStateB2.ToDomainDeviceState(), device.ErrorMsg, device.Type.ToDomainDeviceTypes());
            foreach (var oneAbonent in device.Abonents)
            {
                // SingleOrDefault throws if two groups share the id. A GroupId that matches no
                // group leaves group null, and the next check decides whether that is allowed.
                var group = groups.SingleOrDefault(x => x.Id == oneAbonent.GroupId);
                // Only a non-empty GroupId with no matching group is an error. For example,
                // GroupId "g7" with groups holding only "g1" throws, while an empty or null
                // GroupId passes with group null and the abonent is added without a group.
                if (group is null && !string.IsNullOrEmpty(oneAbonent.GroupId))
                {
                    throw new Exception($"Для абонента {oneAbonent.Id} не найдена группа с идентификатором {oneAbonent.GroupId}");
                }
                // The abonent receives domainDevice as its owner before AddAbonent is called, so
                // the device must already exist when its abonents are mapped.
                domainDevice.AddAbonent(oneAbonent.ToDomain(domainDevice, group));
            }
            return domainDevice;
        }

        /// <summary>
        /// Copies id, name and color one-to-one with no validation.
        /// </summary>
        public static Group ToDomain(this Models.Group group)
        {
            return new Group(group.Id, group.Name, group.Color);
        }

        /// <summary>
        /// Nullable numeric and flag fields default to 0 or false. The intercom abonent list
        /// becomes empty when absent. Otherwise Select is deferred, so an unknown intercom type
        /// string throws only when that sequence is later enumerated, not inside this method.
        /// </summary>
        public static Abonent ToDomain(this Models.Abonent abonent, Device device, Group group)
        {
            var domainAbonent = new Abonent(abonent.Id, device, group, abonent.Title, abonent.Alias, abonent.Role.ToDomainAbonentMode(), abonent.AudioIoNum ?? 0, abonent.OrderNum ?? 0, abonent.Comment, abonent.ShowGroup ?? false, abonent.ShowAlias ?? false, abonent.Available ?? false, abonent.EnableLogging ?? false, abonent.SynIntercomAbonents is null
                ? new List<Domain.Models.SynIntercomAbonent>()
                : abonent.SynIntercomAbonents.Select(x => x.ToDomainSynIntercomAbonent()));
            // Calls RemoveTestMode with the bitwise OR of six test values, then AddTestMode with
            // the value mapped from the wire TestMode. A null or unknown TestMode throws at the
            // AddTestMode step, after the removal has already run.
            domainAbonent.RemoveTestMode(AbonentTestMode.Tone | AbonentTestMode.Loop | AbonentTestMode.LoopBack | AbonentTestMode.Tone2 | AbonentTestMode.ToneServer | AbonentTestMode.Tone2Server);
            domainAbonent.AddTestMode(abonent.TestMode.ToDomainAbonentTestMode());
            domainAbonent.ChangeMode(abonent.Role.ToDomainAbonentMode());
            return domainAbonent;
        }

        public static User ToDomain(this Models.User user)
        {
            return new User(user.Id, user.Name, user.Password, user.Role.ToDomainUserRole());
        }

        /// <summary>
        /// Type and state are both string-mapped and throw on unknown values. The state is applied
        /// through SetState after construction rather than passed to the constructor.
        /// </summary>
        public static IntercomAbonent ToDomain(this Models.IntercomAbonent abonent)
        {
            var intercomAbonent = new IntercomAbonent(abonent.Id, abonent.AbonentType.ToDomainIntercomAbonentType(), abonent.Name);
            intercomAbonent.SetState(abonent.State.ToDomainIntercomCallState());
            return intercomAbonent;
        }

        /// <summary>
        /// The wire name UserByRole maps to DispatcherGroupAbonent and Device maps to
        /// DeviceAbonent. A null type falls into the default branch and throws.
        /// </summary>
        public static IntercomAbonentType ToDomainIntercomAbonentType(this string type)
        {
            switch (type)
            {
                case "UserByRole":
                    return IntercomAbonentType.DispatcherGroupAbonent;
                case "Device":
                    return IntercomAbonentType.DeviceAbonent;
                default:
                    throw new Exception($"Неизвестный тип абонента технической связи: {type}");
            }
        }

        public static SynIntercomGroup ToDomain(this Models.SynIntercomGroup intercom_group)
        {
            return new SynIntercomGroup(intercom_group.Id, intercom_group.Name, intercom_group.Description,
                intercom_group.Abonents != null
                    ? intercom_group.Abonents
                        .Select(x => new NorraTo.Domain.Models.SynIntercomGroupAbonent(x.AbonentId, x.Type.ToDomainSynIntercomAbonentTypes()))
                        .ToList()
                    : new List<Domain.Models.SynIntercomGroupAbonent>());
        }

        /// <summary>
        /// Exact match of the four call states; null or any other casing throws.
        /// </summary>
        public static IntercomCallState ToDomainIntercomCallState(this string state)
        {
            switch (state)
            {
                case "Off": return IntercomCallState.Off;
                case "InCall": return IntercomCallState.InCall;
                case "OutCall": return IntercomCallState.OutCall;
                case "Dialog": return IntercomCallState.Dialog;
                default:
                    throw new Exception($"Неизвестный вариант состояния технической связи: {state}");
            }
        }

        /// <summary>
        /// Validates the button-field size, builds the switch board from the abonent id list,
        /// validates the control-field size, then builds the control board and finally the operator
        /// board. Rows and columns are required and throw when missing, but the three enable flags
        /// default to true when absent. Every non-empty id must name an abonent of one of the given
        /// devices.
        /// </summary>
        public static OperatorBoard ToDomain(this Models.Layout layout, IList<Device> devices)
        {
            if (layout.BtnFieldRows is null)
            {
                throw new Exception("Не указано количество строк коммутационного поля для " + layout.Info?.Id);
            }
            if (layout.BtnFieldColumns is null)
            {
                throw new Exception("Не указано количество столбцов коммутационного поля для " + layout.Info?.Id);
            }
            // Select is deferred, so the id lookup and its exception run when SwitchBoard
            // enumerates the holders, not here. An empty id keeps its slot as an empty
            // placeholder: ["a1", "", "b2"] yields three slots with the middle one unassigned.
            var switchBoardHolders = layout.AbonentIds?.Select(x =>
            {
                if (string.IsNullOrEmpty(x))
                {
                    return new AbonentPlaceHolder();
                }
                // Flattens every device's abonents and takes the first with a matching id. Ids are
                // searched across all devices, and a duplicate id resolves to the abonent of the
                // earliest device in list order.
                var abn = devices.SelectMany(dev => dev.Abonents, (dev, abn) => new {dev, abn})
                    .Where(a => a.abn.Id == x)
                    .Select(a => a.abn)
                    .FirstOrDefault();
                if (abn is null)
                {
                    throw new Exception("Не найден абонент с идентификатором " + x +
                                        ", который задан в конфигурационном поле " + layout.Info?.Id);
                }
                return new AbonentPlaceHolder(abn);
            });
            // A missing AbonentIds list is passed as an empty holder list with the validated row
            // and column counts.
            var switchBoard = new SwitchBoard(layout.BtnFieldRows.Value, layout.BtnFieldColumns.Value, switchBoardHolders ?? new List<AbonentPlaceHolder>());
            // These checks run only after the switch board is built, so a layout missing sizes in
            // both fields reports the button-field error first.
            if (layout.VuFieldRows is null)
            {
                throw new Exception("Не указано количество строк поля контроля для " + layout.Info?.Id);
            }
            if (layout.VuFieldColumns is null)
            {
                throw new Exception("Не указано количество столбцов поля контроля для " + layout.Info?.Id);
            }
            if (layout.VuFieldTotal is null)
            {
                throw new Exception("Не указано количество элементов поля контроля для " + layout.Info?.Id);
            }
            // VuAbonentIds is copied into a new list, so the control board does not share the wire
            // model's list, and a null list becomes empty. ControlFieldMode must be Simple,
            // Extended or Levels, otherwise mapping throws.
            var controlBoard = new ControlBoard(layout.VuFieldRows.Value, layout.VuFieldColumns.Value, layout.VuFieldTotal.Value, layout.VuAbonentIds != null ? new List<string>(layout.VuAbonentIds) : new List<string>(), layout.ControlFieldMode.ToDomainControlFieldMode(), layout.ControlFieldName);
            // Each enable flag is true when absent: null gives true, true gives true, false gives
            // false. A null Info gives a null id and title. The argument order here is button
            // field, control field, then edit permission.
            return new OperatorBoard(layout.Info?.Id, layout.Info?.Title, switchBoard, controlBoard,
                layout.EnableButtonField is null || (bool)layout.EnableButtonField,
                layout.EnableControlField is null || (bool)layout.EnableControlField,
                layout.CanControlEdit is null || (bool)layout.CanControlEdit);
        }

        /// <summary>
        /// Maps the eleven test-mode names one-to-one. Combined names such as LoopAndTone map to
        /// their own enum member rather than being split into parts; null or any other string
        /// throws.
        /// </summary>
        public static AbonentTestMode ToDomainAbonentTestMode(this string value)
        {
            switch (value)
            {
                case "Off": return AbonentTestMode.Off;
                case "Tone": return AbonentTestMode.Tone;
                case "Loop": return AbonentTestMode.Loop;
                case "LoopAndTone": return AbonentTestMode.LoopAndTone;
                case "LoopBack": return AbonentTestMode.LoopBack;
                case "Tone2": return AbonentTestMode.Tone2;
                case "LoopAndTone2": return AbonentTestMode.LoopAndTone2;
                case "ToneServer": return AbonentTestMode.ToneServer;
                case "Tone2Server": return AbonentTestMode.Tone2Server;
                case "ToneAll": return AbonentTestMode.ToneAll;
                case "Tone2All": return AbonentTestMode.Tone2All;
                default:
                    throw new Exception($"Неожиданный режим '{value}' абонента");
            }
        }

        /// <summary>
        /// Mode names are matched exactly. Null or an unknown name throws, and that applies to
        /// every mapper that converts an abonent Role.
        /// </summary>
        public static AbonentMode ToDomainAbonentMode(this string value)
        {
            switch (value)
            {
                case "Listener": return AbonentMode.Listener;
                case "Speaker": return AbonentMode.Speaker;
                case "Dialog": return AbonentMode.Dialog;
                case "Mute": return AbonentMode.Mute;
                default:
                    throw new Exception($"Неожиданный режим '{value}' абонента");
            }
        }

        public static string ToApiAbonentMode(this AbonentMode value)
        {
            switch (value)
            {
                case AbonentMode.Listener: return "Listener";
                case AbonentMode.Speaker: return "Speaker";
                case AbonentMode.Dialog: return "Dialog";
                case AbonentMode.Mute: return "Mute";
                default:
                    throw new Exception($"Неожиданный режим '{value}' абонента");
            }
        }

        public static string ToApiTestMode(this AbonentTestMode value)
        {
            switch (value)
            {
                case AbonentTestMode.Off: return "Off";
                case AbonentTestMode.Loop: return "Loop";
                case AbonentTestMode.LoopBack: return "LoopBack";
                case AbonentTestMode.LoopAndTone: return "LoopAndTone";
                case AbonentTestMode.Tone: return "Tone";
                case AbonentTestMode.Tone2: return "Tone2";
                case AbonentTestMode.LoopAndTone2: return "LoopAndTone2";
                case AbonentTestMode.ToneServer: return "ToneServer";
                case AbonentTestMode.Tone2Server: return "Tone2Server";
                case AbonentTestMode.ToneAll: return "ToneAll";
                case AbonentTestMode.Tone2All: return "Tone2All";
                default:
                    throw new Exception($"Неожиданный тестовый режим '{value}' абонента");
            }
        }

        /// <summary>
        /// Null maps to Unknown, which lets the device-change mapper pass through a missing Info
        /// without failing. An empty string is not null and throws.
        /// </summary>
        public static DeviceState ToDomainDeviceState(this string value)
        {
            switch (value)
            {
                case "Disconnected": return DeviceState.Disconnected;
                case "Connected": return DeviceState.Connected;
                case "NotConfigured": return DeviceState.NotConfigured;
                case null: return DeviceState.Unknown;
                default:
                    throw new Exception($"Неожиданное состояние '{value}' устройства");
            }
        }

        /// <summary>
        /// Only the six listed type names are accepted. Unlike device states, a null Type throws.
        /// </summary>
        public static DeviceTypes ToDomainDeviceTypes(this string value)
        {
            switch (value)
            {
                case "None": return DeviceTypes.None;
                case "TR804": return DeviceTypes.TR804;
                case "Desktop": return DeviceTypes.Desktop;
                case "TR801": return DeviceTypes.TR801;
                case "TR803": return DeviceTypes.TR803;
                case "TR812": return DeviceTypes.TR812;
                default:
                    throw new Exception($"Неожиданный тип '{value}' устройства");
            }
        }

        /// <summary>
        /// Only two roles exist on the wire; any other string, including null, throws.
        /// </summary>
        public static UserRole ToDomainUserRole(this string value)
        {
            switch (value)
            {
                case "Operator": return UserRole.Operator;
                case "Admin": return UserRole.Admin;
                default:
                    throw new Exception($"Неожиданная роль '{value}' пользователя");
            }
        }

        /// <summary>
        /// Seven operator-to-abonent modes are matched exactly; ToApi(OperatorToAbonentMode) is the
        /// inverse and throws for values outside the same seven.
        /// </summary>
        public static OperatorToAbonentMode ToDomainOperatorToAbonentMode(this string value)
        {
            switch (value)
            {
                case "Off": return OperatorToAbonentMode.Off;
                case "Listen": return OperatorToAbonentMode.Listen;
                case "Dialog": return OperatorToAbonentMode.Dialog;
                case "AbonentListen": return OperatorToAbonentMode.AbonentListen;
                case "ServerListen": return OperatorToAbonentMode.ServerListen;
                case "ServerDialog": return OperatorToAbonentMode.ServerDialog;
                case "MixDialog": return OperatorToAbonentMode.MixDialog;
                default:
                    throw new Exception($"Неожиданный режим работы оператора с абонентом '{value}'");
            }
        }

        /// <summary>
        /// Keeps the id and maps the type string; an unknown type throws.
        /// </summary>
        public static SynIntercomAbonent ToDomainSynIntercomAbonent(this Models.SynIntercomAbonent value)
        {
            return new SynIntercomAbonent(value.Id, value.Type.ToDomainSynIntercomAbonentTypes());
        }

        /// <summary>
        /// Shared by abonent mapping and intercom-group mapping, so the same three names are valid
        /// in both places.
        /// </summary>
        public static SynIntercomAbonentTypes ToDomainSynIntercomAbonentTypes(this string value)
        {
            switch (value)
            {
                case "Abonent": return SynIntercomAbonentTypes.Abonent;
                case "Group": return SynIntercomAbonentTypes.Group;
                case "GatewayChannel": return SynIntercomAbonentTypes.GatewayChannel;
                default:
                    throw new Exception($"Неожиданный тип абонента '{value}'");
            }
        }

        public static string ToApi(this SynIntercomAbonentTypes value)
        {
            switch (value)
            {
                case SynIntercomAbonentTypes.Abonent:
                    return "Abonent";
                case SynIntercomAbonentTypes.Group:
                    return "Group";
                case SynIntercomAbonentTypes.GatewayChannel:
                    return "GatewayChannel";
                default:
                    throw new Exception($"Неожиданный тип абонента '{value}' ");
            }
        }

        public static string ToApi(this OperatorToAbonentMode value)
        {
            switch (value)
            {
                case OperatorToAbonentMode.Off: return "Off";
                case OperatorToAbonentMode.Listen: return "Listen";
                case OperatorToAbonentMode.Dialog: return "Dialog";
                case OperatorToAbonentMode.AbonentListen: return "AbonentListen";
                case OperatorToAbonentMode.ServerListen: return "ServerListen";
                case OperatorToAbonentMode.ServerDialog: return "ServerDialog";
                case OperatorToAbonentMode.MixDialog: return "MixDialog";
                default:
                    throw new Exception($"Неожиданный режим работы оператора с абонентом '{value}' ");
            }
        }

        /// <summary>
        /// Copies title, status and detail into the application-layer problem type.
        /// </summary>
        public static NorraTo.Application.Services.SynapseService.ProblemDetails ToApplication(this Models.ProblemDetails problemDetails)
        {
            return new ProblemDetails(problemDetails.Title, problemDetails.Status, problemDetails.Detail);
        }

        public static NotifyDeviceCreated ToApplication(this Models.DeviceCreateNotify deviceCreateNotify)
        {
            return new NotifyDeviceCreated(deviceCreateNotify.Info?.ToDomain(new List<Group>()));
        }

        public static NotifyDeviceChanged ToApplication(this Models.DeviceChangeNotify deviceChangeNotify)
        {
            return new NotifyDeviceChanged(
                deviceChangeNotify.Info?.Id,
                deviceChangeNotify.Info?.Title,
                deviceChangeNotify.Info?.Comment,
                deviceChangeNotify.Info?.Enabled ?? false,
                (deviceChangeNotify.Info?.State).ToDomainDeviceState(),
                deviceChangeNotify.Info?.OrderNum ?? 0,
                deviceChangeNotify.Info?.IpAddr,
                deviceChangeNotify.Info?.IpAddr2,
                deviceChangeNotify.Info?.BuildVersion,
                deviceChangeNotify.Info?.HardwareFirmware,
                deviceChangeNotify.Info?.FrontPanelFirmware,
                (deviceChangeNotify.Info?.ConnectionStateA1).ToDomainDeviceState(),
                (deviceChangeNotify.Info?.ConnectionStateA2).ToDomainDeviceState(),
                (deviceChangeNotify.Info?.ConnectionStateB1).ToDomainDeviceState(),
                (deviceChangeNotify.Info?.ConnectionStateB2).ToDomainDeviceState(),
                deviceChangeNotify.Info?.ErrorMsg
                );
        }

        public static NotifyDeviceDeleted ToApplication(this Models.DeviceDeletedNotify deviceDeletedNotify)
        {
            return new NotifyDeviceDeleted(deviceDeletedNotify.DeviceId);
        }

        /// <summary>
        /// Only Sine2Freq is carried over; it is null when Info is null.
        /// </summary>
        public static NotifyFrequencyChanged ToApplication(this Models.MixerConfigChangeNotify mixerConfigChangeNotify)
        {
            return new NotifyFrequencyChanged(mixerConfigChangeNotify.Info?.Sine2Freq);
        }

        public static NotifyAbonentChanged ToApplication(this Models.AbonentNotify abonentNotify)
        {
            // A null Info makes the SynIntercomAbonents check true and yields an empty list.
            // Otherwise the projection stays deferred, as in abonent mapping.
            return new NotifyAbonentChanged(
                abonentNotify.Info?.Id,
                abonentNotify.Info?.DeviceId,
                abonentNotify.Info?.GroupId,
                abonentNotify.Info?.Title,
                abonentNotify.Info?.Alias,
                abonentNotify.Info?.Role.ToDomainAbonentMode(),
                abonentNotify.Info?.AudioIoNum ?? 0,
                abonentNotify.Info?.OrderNum ?? 0,
                abonentNotify.Info?.Comment,
                abonentNotify.Info?.ShowGroup ?? false,
                abonentNotify.Info?.ShowAlias ?? false,
                abonentNotify.Info?.Available ?? false,
                abonentNotify.Info?.TestMode.ToDomainAbonentTestMode() ?? AbonentTestMode.Off,
                abonentNotify.Info?.InGain,
                abonentNotify.Info?.OutGain,
                abonentNotify.Info?.EnableLogging ?? false,
                abonentNotify.Info?.SynIntercomAbonents is null
                    ? new List<Domain.Models.SynIntercomAbonent>()
                    : abonentNotify.Info?.SynIntercomAbonents.Select(x => x.ToDomainSynIntercomAbonent())
            );
        }

        /// <summary>
        /// Group create and change notifications both map the full group and carry null when Info
        /// is missing.
        /// </summary>
        public static NotifyGroupCreated ToApplication(this Models.GroupCreateNotify groupCreateNotify)
        {
            return new NotifyGroupCreated(groupCreateNotify.Info?.ToDomain());

        }

        public static NotifyGroupChanged ToApplication(this Models.GroupChangeNotify groupChangeNotify)
        {
                return new NotifyGroupChanged(groupChangeNotify.Info?.ToDomain());
        }

        public static NotifyGroupDeleted ToApplication(this Models.GroupDeleteNotify groupDeleteNotify)
        {
            return new NotifyGroupDeleted(groupDeleteNotify.GroupId);
        }

        public static NotifyBoardCreated ToApplication(this Models.LayoutCreateNotify layoutCreateNotify)
        {
            var abonentIds = layoutCreateNotify.Info?.AbonentIds;
            if (layoutCreateNotify.Info != null)
            {
                layoutCreateNotify.Info.AbonentIds = null;
            }
            return new NotifyBoardCreated(layoutCreateNotify.Info?.ToDomain(new List<Device>()), abonentIds ?? new List<string>());
        }

        /// <summary>
        /// Passes every layout field as a separate argument rather than building an OperatorBoard.
        /// AbonentIds and VuAbonentIds fall back to empty lists and are copied by ToList.
        /// AbonentIds is also cleared on the received model, as in the create mapper.
        /// </summary>
        public static NotifyBoardUpdated ToApplication(this Models.LayoutChangeNotify layoutUpdateNotify)
        {
            var abonentIds = layoutUpdateNotify.Info?.AbonentIds ?? new List<string>();
            var vuAbonentIds = layoutUpdateNotify.Info?.VuAbonentIds ?? new List<string>();
            if (layoutUpdateNotify.Info != null)
            {
                layoutUpdateNotify.Info.AbonentIds = null;
            }
            // Info and its nested Info are dereferenced directly for id and title, so both must be
            // present. Missing sizes become 0 and the enable flags default to true. The
            // control-field flag comes before the button-field flag in this argument list.
            return new NotifyBoardUpdated(layoutUpdateNotify.Info.Info.Id, layoutUpdateNotify.Info.Info.Title,
                layoutUpdateNotify.Info?.BtnFieldRows ?? 0,  layoutUpdateNotify.Info?.BtnFieldColumns ?? 0,
                layoutUpdateNotify.Info?.VuFieldRows ?? 0, layoutUpdateNotify.Info?.VuFieldColumns ?? 0,
                layoutUpdateNotify.Info?.VuFieldTotal ?? 0, abonentIds.ToList(), vuAbonentIds.ToList(),
                layoutUpdateNotify.Info?.ControlFieldName,
                layoutUpdateNotify.Info?.ControlFieldMode.ToDomainControlFieldMode() ?? 0,
                layoutUpdateNotify.Info?.EnableControlField is null ||
                (bool)layoutUpdateNotify.Info?.EnableControlField,
                layoutUpdateNotify.Info?.EnableButtonField is null ||
                (bool)layoutUpdateNotify.Info?.EnableButtonField,
                layoutUpdateNotify.Info?.CanControlEdit is null || (bool)layoutUpdateNotify.Info?.CanControlEdit
            );
        }

        public static NotifyBoardDeleted ToApplication(this Models.LayoutDeleteNotify layoutDeleteNotify)
        {
            return new NotifyBoardDeleted(layoutDeleteNotify.LayoutId);
        }

        /// <summary>
        /// The creation time stays DateTime.MinValue when Info or DateCreated is missing or empty.
        /// Otherwise ParseExact requires the exact pattern including milliseconds and throws
        /// FormatException on anything else, such as a timestamp without the millisecond part.
        /// </summary>
        public static NotifyConnectionCreated ToApplication(this Models.ConnectionCreateNotify connectionCreateNotify)
        {
            var dateTime = new DateTime();
            if (connectionCreateNotify != null && connectionCreateNotify.Info != null && !string.IsNullOrEmpty(connectionCreateNotify.Info.DateCreated))
            {
                // InvariantCulture keeps the '/' and ':' separators literal, so parsing does not
                // depend on the local culture.
                dateTime = DateTime.ParseExact(connectionCreateNotify.Info.DateCreated, "yyyy/MM/dd HH:mm:ss.fff",
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            // A null Info gives a null id, abonent list, master abonent and creator. A present
            // Info with a null Abonents list makes ToList throw.
            return new NotifyConnectionCreated(
                connectionCreateNotify.Info?.Id,
                connectionCreateNotify.Info?.Abonents.ToList(),
                connectionCreateNotify.Info?.MasterAbonent,
                dateTime,
                connectionCreateNotify.Info?.UserCreated
            );
        }

        public static NotifyConnectionDeleted ToApplication(this Models.ConnectionDeleteNotify connectionDeleteNotify)
        {
            return new NotifyConnectionDeleted(connectionDeleteNotify.ConnectionId);
        }
        /// <summary>
        /// Uses the same date handling as the create mapper and adds the Blocked flag. In this
        /// constructor the master abonent comes before the abonent list, the reverse of the create
        /// notification.
        /// </summary>
        public static NotifyConnectionChanged ToApplication(this Models.ConnectionChangeNotify connectionChangeNotify)
        {
            var dateTime = new DateTime();
            if (connectionChangeNotify != null && connectionChangeNotify.Info != null && !string.IsNullOrEmpty(connectionChangeNotify.Info.DateCreated))
            {
                dateTime = DateTime.ParseExact(connectionChangeNotify.Info.DateCreated, "yyyy/MM/dd HH:mm:ss.fff",
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            return new NotifyConnectionChanged(
                connectionChangeNotify.Info?.Id,
                connectionChangeNotify.Info?.MasterAbonent,
                connectionChangeNotify.Info?.Abonents.ToList(),
                connectionChangeNotify.Info?.Blocked,
                dateTime,
                connectionChangeNotify.Info?.UserCreated
            );
        }

        /// <summary>
        /// User create and change notifications carry null when Info is missing; otherwise the Role
        /// must map.
        /// </summary>
        public static NotifyUserCreated ToApplication(this Models.UserCreateNotify userCreateNotify)
        {
            return new NotifyUserCreated(userCreateNotify.Info?.ToDomain());
        }

        public static NotifyUserChanged ToApplication(this Models.UserChangeNotify userChangeNotify)
        {
            return new NotifyUserChanged(userChangeNotify.Info?.ToDomain());
        }

        public static NotifyUserDeleted ToApplication(this Models.UserDeleteNotify userDeleteNotify)
        {
            return new NotifyUserDeleted(userDeleteNotify.UserId);
        }

        /// <summary>
        /// A null Abonent gives a null id and name, the default enum value for the type, and Off
        /// for the state. A present Abonent with an unknown type or state still throws.
        /// </summary>
        public static NotifyIntercomAbonentChanged ToApplication(this Models.IntercomAbonentChangeNotify
            intercomAbonentChangeNotify)
        {
            return new NotifyIntercomAbonentChanged(
                intercomAbonentChangeNotify.Abonent?.Id,
                intercomAbonentChangeNotify.Abonent?.Name,
                intercomAbonentChangeNotify.Abonent?.AbonentType.ToDomainIntercomAbonentType() ??
                default(IntercomAbonentType),
                intercomAbonentChangeNotify.Abonent?.State.ToDomainIntercomCallState() ?? IntercomCallState.Off
            );
        }

        public static NotifyIntercomAbonentDeleted ToApplication(this Models.IntercomAbonentDeleteNotify
            intercomAbonentNotify)
        {
            return new NotifyIntercomAbonentDeleted(intercomAbonentNotify.Abonent?.Id);
        }

        /// <summary>
        /// Uses the full intercom abonent mapping, so both type and state must be valid; a null
        /// Abonent gives null.
        /// </summary>
        public static NotifyIntercomAbonentCreated ToApplication(this Models.IntercomAbonentCreateNotify
            intercomAbonentNotify)
        {
            return new NotifyIntercomAbonentCreated(intercomAbonentNotify.Abonent?.ToDomain());
        }

        /// <summary>
        /// Inverse of the layout mapping. Empty placeholders become empty strings, so a board read
        /// from ["a1", ""] is written back as the same two entries and slot positions are
        /// preserved. The control mode goes through ToApi and throws for values outside the three
        /// members.
        /// </summary>
        public static Models.Layout ToApi(this OperatorBoard board)
        {
            return new Models.Layout()
            {
                Info = new Models.LayoutInfo()
                {
                    Id = board.Id,
                    Title = board.Title
                },
                AbonentIds = board.SwitchBoard.AbonentPlaceHolders.Select(x => x.Abonent?.Id ?? "").ToList(),
                BtnFieldRows = board.SwitchBoard.RowsCount,
                BtnFieldColumns = board.SwitchBoard.ColumnsCount,
                VuFieldRows = board.ControlBoard.RowsCount,
                VuFieldColumns = board.ControlBoard.ColumnsCount,
                VuFieldTotal = board.ControlBoard.TotalElementsCount,
                VuAbonentIds = board.ControlBoard.VuAbonents,
                ControlFieldMode = board.ControlBoard.Mode.ToApi(),
                EnableButtonField = board.EnableSwitchBoard,
                EnableControlField = board.EnableControlBoard,
                ControlFieldName = board.ControlBoard.Title,
                CanControlEdit = board.CanControlBoardEdit
            };
        }

        /// <summary>
        /// Missing scalar values become 0 or false, and path strings pass through as they are. The
        /// nested SessionRtpQueueParams, DeviceRtpQueueParams, LogShareParams, AudioLogConfig and
        /// AudioParams objects are dereferenced directly and must all be present. Audio values are
        /// cast to nullable float or int before the ?? so a missing value falls back to 0.
        /// </summary>
        public static Domain.Models.ServerConfig ToDomain(this Models.ServerConfig config)
        {
            return new ServerConfig
            {
                RtpPortMax = config.RtpPortMax ?? 0,
                RtpPortMin = config.RtpPortMin ?? 0,
                SessionRtpPortMax = config.SessionRtpPortMax ?? 0,
                SessionRtpPortMin = config.SessionRtpPortMin ?? 0,
                SessionRtpQueueParams = new SessionRtpQueueParams
                {
                   RecvDelay =  config.SessionRtpQueueParams.RecvDelay ?? 0,
                   RecvDelayMax = config.SessionRtpQueueParams.RecvDelayMax ?? 0
                },
                DeviceRtpQueueParams = new SessionRtpQueueParams
                {
                    RecvDelay = config.DeviceRtpQueueParams.RecvDelay ?? 0,
                    RecvDelayMax = config.DeviceRtpQueueParams.RecvDelayMax ?? 0
                },
                ShareParams = new LogShareParams
                {
                    Server1AudioLogPath = config.LogShareParams.Server1AudioLogPath,
                    Server2AudioLogPath = config.LogShareParams.Server2AudioLogPath,
                    Server1OperationLogPath = config.LogShareParams.Server1OperationLogPath,
                    Server2OperationLogPath = config.LogShareParams.Server2OperationLogPath
                },
                AudioLogConf = new AudioLogConfig
                {
                    BlockSizeMs = config.AudioLogConfig.BlockSizeMs ?? 0,
                    FileDurationMin = config.AudioLogConfig.FileDurationMin ?? 0,
                    Path = config.AudioLogConfig.Path,
                    RetentionDays = config.AudioLogConfig.RetentionDays ?? 0,
                    UseLocalTime = config.AudioLogConfig.UseLocalTime ?? false
                },
                AudioParams = new AudioParams
                {
                    LevelOverflow = (float?)config.AudioParams.LevelOverflow ?? 0,
                    NominalLevel = (float?)config.AudioParams.NominalLevel ?? 0,
                    SilenceAudioThreshold = (float?)config.AudioParams.SilenceAudioThreshold ?? 0,
                    SilenceCountThreshold = (int?)config.AudioParams.SilenceCountThreshold ?? 0
                }
                
            };
        }

        /// <summary>
        /// Only RingtoneEnabled is mapped, and a missing value is treated as disabled.
        /// </summary>
        public static Domain.Models.UserSettings ToDomain(this Models.UserSettings user_settings)
        {

            return new UserSettings
            {

                RingtoneEnabled = user_settings.RingtoneEnabled ?? false,
            };
        }

        /// <summary>
        /// Exact names only; null throws, so a layout without ControlFieldMode cannot be mapped to
        /// an operator board.
        /// </summary>
        public static ControlBoardMode ToDomainControlFieldMode(this string value)
        {
            switch (value)
            {
                case "Simple": return ControlBoardMode.Simple;
                case "Extended": return ControlBoardMode.Extended;
                case "Levels": return ControlBoardMode.Levels;
                default:
                    throw new Exception($"Неожиданный режим поля контроля '{value}'");
            }
        }

        /// <summary>
        /// Used when a board is written back through ToApi(OperatorBoard); values outside the three
        /// members throw.
        /// </summary>
        public static string ToApi(this ControlBoardMode value)
        {
            switch (value)
            {
                case ControlBoardMode.Simple: return "Simple";
                case ControlBoardMode.Extended: return "Extended";
                case ControlBoardMode.Levels: return "Levels";
                default:
                    throw new Exception($"Неожиданный режим поля контроля '{value}' ");
            }
        }

        public static Models.SynIntercomAbonent ToApiSynIntercomAbonent(this Domain.Models.SynIntercomAbonent intercomAbonent)
        {
            return new Models.SynIntercomAbonent
            {
                Id = intercomAbonent.Id,
                Type = intercomAbonent.Type.ToApi()
            };
        }

        /// <summary>
        /// Group deletions carry only the id, while create and change notifications map the full
        /// group and carry null when Info is missing.
        /// </summary>
        public static NotifySynIntercomGroupDelete ToApplication(this Models.SynIntercomGroupDeleteNotify
            synIntercomGroupNotify)
        {
            return new NotifySynIntercomGroupDelete(synIntercomGroupNotify.GroupId);
        }

        public static NotifySynIntercomGroupCreate ToApplication(this Models.SynIntercomGroupCreateNotify
            synIntercomGroupNotify)
        {
            return new NotifySynIntercomGroupCreate(synIntercomGroupNotify.Info?.ToDomain());
        }

        public static NotifySynIntercomGroupChange ToApplication(this Models.SynIntercomGroupChangeNotify
            synIntercomGroupNotify)
        {
            return new NotifySynIntercomGroupChange(synIntercomGroupNotify.Info?.ToDomain());
        }

        /// <summary>
        /// Maps every item in order through the item mapper. LicenseInfoItems must not be null, and
        /// an empty list gives a license with no items.
        /// </summary>
        public static License ToDomain(this Models.License license)
        {
            List<LicenseInfoItem> items = new List<LicenseInfoItem>();
            foreach (Models.LicenseInfoItem item in license.LicenseInfoItems)
            {
                items.Add(item.ToDomain());
            }
            return new License(license.KeyId, license.Copyright, items);
        }

        /// <summary>
        /// Passes type, description and value through without conversion.
        /// </summary>
        public static LicenseInfoItem ToDomain(this Models.LicenseInfoItem item)
        {
            return new LicenseInfoItem(item.Type, item.Description, item.Value);
        }
    }
}
