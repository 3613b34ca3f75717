/*
 * Requests that the board with BoardId become the one used here. ToString writes the command as
 * JSON for logging.
 */
using MediatR;
using Newtonsoft.Json;

namespace NorraTo.Application.UseCases.Boards.Commands
{
    public class SetBoardForUseCommand : IRequest
    {
        public string BoardId { get; set; }

        public override string ToString()
        {
            var stringCommandLog = JsonConvert.SerializeObject(this);
            return $"{nameof(SetBoardForUseCommand)}: {stringCommandLog}";
        }
    }
}
