using MediatR;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    /// <summary>
    /// Команда 'Соединить как конференцию'
    /// </summary>
    public class ConnectAsConferenceCommand : IRequest<string>
    {
        /// <summary>
        /// Список идентификаторов абонентов
        /// </summary>
        public List<string> AbonentIds { get; set; }


        /// <summary>
        /// Описание экземпляра в строковом представлении
        /// </summary>
        /// <returns>Описание экземпляра в строковом представлении</returns>
        public override string ToString()
        {
            // Json.NET serializes the whole command, for example "ConnectAsConferenceCommand:
            // {"AbonentIds":["a","b","c"]}". A null list is written as null.
            string body = JsonConvert.SerializeObject(this);

            return $"{nameof(ConnectAsConferenceCommand)}: {body}";
        }
    }
}
