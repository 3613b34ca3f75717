/*
 * Carries one abonent id and two AbonentTestMode values, one to add and one to remove. ToString
 * returns the class name followed by the command serialized as JSON.
 */
namespace NorraTo.Application.UseCases.Abonents.Commands
{
    using Domain.Models;
    using MediatR;

    public class ChangeAbonentTestModesCommand : IRequest
    {
        public string AbonentId { get; set; }

        public AbonentTestMode AddModes { get; set; }

        public AbonentTestMode RemoveModes { get; set; }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return $"{nameof(ChangeAbonentTestModesCommand)}: {s}";
        }
    }
}
