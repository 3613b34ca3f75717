/*
 * Carries an abonent id and the complete list of intercom abonents it is allowed to connect to;
 * ToString serializes everything, the list included, to JSON after the type name.
 */
using MediatR;

using Newtonsoft.Json;

using NorraTo.Domain.Models;

using System.Collections.Generic;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class ChangeAbonentIntercomConnectionCommand : IRequest
    {
        public string Id { get; set; }
        public List<SynIntercomAbonent> IntercomAbonents { get; set; }

        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(ChangeAbonentIntercomConnectionCommand)}: {json}";
        }
    }
}
