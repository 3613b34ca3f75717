/*
 * Turns a communication into a grid row: a type caption chosen from the communication type, and
 * columns keyed by each abonent's position.
 */
using NorraTo.Domain.Models;
using System.Collections.Generic;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Строка списка активных соединений: по колонке на имя и на идентификатор каждого абонента
    /// </summary>
    public class ActiveConnectionView
    {
        public ActiveConnectionView(Communication communication)
        {
            Communication = communication;
            AbonenNameColumns = new Dictionary<string, string>();
            AbonenIdColumns = new Dictionary<string, string>();

            // Keys are numbered from 1 in the order of communication.Abonents. For example, two
            // abonents give "Абонент 1", "Абонент 2" and "Абонент 1 ID", "Абонент 2 ID". Titles
            // are stored as they are, even when empty.
            var i = 1;
            foreach (var abonent in communication.Abonents)
            {
                AbonenNameColumns[$"Абонент {i}"] = abonent.Title;
                AbonenIdColumns[$"Абонент {i} ID"] = abonent.Id;
                i++;
            }
        }

        public Communication Communication { get; private set; }

        public string Type
        {
            get
            {
                switch (Communication.CommunicationType)
                {
                    case CommunicationType.Group:
                        return "Группа";
                    case CommunicationType.Conference:
                        return "Конференция";
                    default:
                        // Any type other than Group or Conference is shown as a plain connection.
                        return "Соединение";
                }
            }
        }

        public Dictionary<string, string> AbonenNameColumns { get; private set; }

        public Dictionary<string, string> AbonenIdColumns { get; private set; }
    }
}
