/*
 * Requests that loopback be switched on or off for one abonent. Equals and GetHashCode compare
 * AbonentId and Enable, so two commands with the same id and flag are equal and hash alike.
 */
namespace NorraTo.Application.UseCases.Abonents.Commands
{
    using MediatR;
    using System.Collections.Generic;

    public class SetLoopBackForAbonentCommand : IRequest
    {
        public string AbonentId { get; set; }

        public bool Enable { get; set; }

        public override string ToString()
        {
            var s = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return $"{nameof(SetLoopBackForAbonentCommand)}: {s}";
        }

        public override bool Equals(object obj)
        {
            return obj is SetLoopBackForAbonentCommand command &&
                   AbonentId == command.AbonentId &&
                   Enable == command.Enable;
        }

        public override int GetHashCode()
        {
            int hashCode = 906094387;
            // EqualityComparer<string>.Default tolerates a null AbonentId.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AbonentId);
            hashCode = hashCode * -1521134295 + Enable.GetHashCode();
            return hashCode;
        }
    }
}
