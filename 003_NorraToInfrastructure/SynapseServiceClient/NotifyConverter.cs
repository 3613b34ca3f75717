/*
 * Turns notification JSON into a concrete notification object chosen by the string in its "Type"
 * property. CanConvert matches only the exact Notify type, so the converter handles reads that ask
 * for Notify. ReadJson loads the whole object, reads "Type", and maps each known value to one
 * class. It then deserializes the same JSON as that class with the caller's serializer, and
 * unknown values raise SynapseCallErrorException. Writing is switched off through CanWrite, so
 * serialization never uses this converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using NorraTo.Application.Exceptions;
using NorraTo.Infrastructure.SynapseServiceClient.Models;

namespace NorraTo.Infrastructure.SynapseServiceClient
{
        /// <summary>
        /// Преобразует json оповещения в конкретный тип наследника <see cref="Notify"/> для каждого типа оповещения
        /// </summary>
        public class NotifyConverter : JsonConverter
        {
            /// <summary>
            /// Exact equality rather than IsAssignableFrom is what stops recursion: when ReadJson
            /// asks the same serializer for a concrete class, CanConvert returns false for it, so
            /// the converter is not entered again.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Notify);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // Loading the full object first means "Type" can be read wherever it sits among
                // the properties, and the buffered token can then be deserialized again as the
                // chosen class.
                var jsonObject = JObject.Load(reader);

                var type = jsonObject["Type"].Value<string>();
                // The string switch is ordinal and case-sensitive, so "abonentNotify" does not
                // match "AbonentNotify" and falls to the default branch.
                switch (type)
                {
                    case "AbonentNotify":
                        // Passing the incoming serializer keeps its settings and registered
                        // converters for the nested members of the concrete class.
                        return jsonObject.ToObject<AbonentNotify>(serializer);

                    case "DeviceCreateNotify":
                        return jsonObject.ToObject<DeviceCreateNotify>(serializer);

                    case "DeviceChangeNotify":
                        return jsonObject.ToObject<DeviceChangeNotify>(serializer);

                    case "DeviceDeletedNotify":
                        return jsonObject.ToObject<DeviceDeletedNotify>(serializer);

                    case "GroupCreateNotify":
                        return jsonObject.ToObject<GroupCreateNotify>(serializer);

                    case "GroupChangeNotify":
                        return jsonObject.ToObject<GroupChangeNotify>(serializer);

                    case "GroupDeleteNotify":
                        return jsonObject.ToObject<GroupDeleteNotify>(serializer);

                    case "LayoutCreateNotify":
                        return jsonObject.ToObject<LayoutCreateNotify>(serializer);

                    case "LayoutChangeNotify":
                        return jsonObject.ToObject<LayoutChangeNotify>(serializer);

                    case "LayoutDeleteNotify":
                        return jsonObject.ToObject<LayoutDeleteNotify>(serializer);

                    case "ConnectionCreateNotify":
                        return jsonObject.ToObject<ConnectionCreateNotify>(serializer);

                    case "ConnectionDeleteNotify":
                        return jsonObject.ToObject<ConnectionDeleteNotify>(serializer);

                    case "ConnectionChangeNotify":
                        return jsonObject.ToObject<ConnectionChangeNotify>(serializer);

                    case "UserCreateNotify":
                        return jsonObject.ToObject<UserCreateNotify>(serializer);

                    case "UserDeleteNotify":
                        return jsonObject.ToObject<UserDeleteNotify>(serializer);

                    case "UserChangeNotify":
                        return jsonObject.ToObject<UserChangeNotify>(serializer);

                    // Both names produce the same IntercomAbonentChangeNotify, so incoming JSON
                    // may carry either one.
                    case "IntercomAbonentNotify":               // для обратной совместимости
                    case "IntercomAbonentChangeNotify":         // рабочий вариант типа
                        return jsonObject.ToObject<IntercomAbonentChangeNotify>(serializer);

                    case "IntercomAbonentDeleteNotify":
                        return jsonObject.ToObject<IntercomAbonentDeleteNotify>(serializer);

                    case "IntercomAbonentCreateNotify":
                        return jsonObject.ToObject<IntercomAbonentCreateNotify>(serializer);

                    case "SessionDataNotify":
                        return jsonObject.ToObject<SessionDataNotify>(serializer);

                    case "MixerConfigChangeNotify":
                        return jsonObject.ToObject<MixerConfigChangeNotify>(serializer);

                    case "SynIntercomGroupCreateNotify":
                        return jsonObject.ToObject<SynIntercomGroupCreateNotify>(serializer);

                    case "SynIntercomGroupChangeNotify":
                        return jsonObject.ToObject<SynIntercomGroupChangeNotify>(serializer);

                    case "SynIntercomGroupDeleteNotify":
                        return jsonObject.ToObject<SynIntercomGroupDeleteNotify>(serializer);

                    // Any name not listed above is rejected, and the message carries the received
                    // value so the unexpected name shows in the error.
                    default:
                        throw new SynapseCallErrorException($"dev. Неожиданный тип уведомления при разборе json: {type}");
                }
            }

            /// <summary>
            /// With CanWrite false, Json.NET serializes these objects without this converter, so it
            /// does not call WriteJson during serialization.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotImplementedException();
            }
        }
}
