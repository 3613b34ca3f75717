using MediatR;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    /// <summary>
    /// Команда 'Создание группы с заданным ведущим абонентом'
    /// </summary>
    public class ConnectAsGroupWithMainAbonentCommand : IRequest<string>
    {
        /// <summary>
        /// Идентификатор ведущего абонента
        /// </summary>
        public string MainAbonentId { get; set; }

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
            // The output includes both properties, for example
            // "ConnectAsGroupWithMainAbonentCommand:
            // {"MainAbonentId":"m","AbonentIds":["a","b"]}". A null field is written as null.
            string body = JsonConvert.SerializeObject(this);

            return $"{nameof(ConnectAsGroupWithMainAbonentCommand)}: {body}";
        }
    }
}
