using MediatR;
using Newtonsoft.Json;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Команда для изменения режима работы оператора с абонентом
    /// </summary>
    public class ChangeOperatorModeCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента, по которому будет произведено обновление конфигурации
        /// </summary>
        public string AbonentId { get; set; }

        /// <summary>
        /// Режим работы оператора с абонентом
        /// </summary>
        public OperatorToAbonentMode Mode { get; set; }

        /// <summary>
        /// Переопределение для вывода в лог
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"ChangeOperatorModeCommand: {json}";
        }
    }
}
