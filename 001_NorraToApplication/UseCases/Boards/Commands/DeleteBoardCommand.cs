/*
 * Requests deletion of the board with the given Id. ToString writes the command as JSON for
 * logging.
 */
using MediatR;
using Newtonsoft.Json;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class DeleteBoardCommand : IRequest
    {
        public string Id { get; set; }

        public override string ToString()
        {
            var stringCommandLog = JsonConvert.SerializeObject(this);
            return $"{nameof(DeleteBoardCommand)}: {stringCommandLog}";
        }
    }
}
