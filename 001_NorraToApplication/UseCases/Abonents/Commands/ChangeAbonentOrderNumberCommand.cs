using MediatR;
using Newtonsoft.Json;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Комманда изменения порядкового номера для отображения
    /// </summary>
    public class ChangeAbonentOrderNumberCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        /// <value>GUID одного из <c>domainStore.Abonents</c></value>
        public string Id { get; set; }
        
        /// <summary>
        /// Новый порядковый номер абонента в таблице
        /// </summary>
        public int OrderNumber { get; set; }
        
        /// <inheritdoc />
        public override string ToString()
        {
            // Both Id and OrderNumber are serialized, so the text names the abonent and the
            // requested position. New properties appear here automatically.
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(ChangeAbonentOrderNumberCommand)}: {json}";
        }
    }
}
