/*
 * Carries an abonent id and the new comment text as a MediatR request; ToString serializes the
 * whole command to JSON after its type name.
 */
using MediatR;

using Newtonsoft.Json;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class ChangeAbonentCommentCommand : IRequest
    {
        public string Id { get; set; }
        public string Comment { get; set; }

        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(ChangeAbonentCommentCommand)}: {json}";
        }
    }
}
