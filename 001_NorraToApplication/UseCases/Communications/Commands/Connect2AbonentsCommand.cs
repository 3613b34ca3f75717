/*
 * Looks up two abonents in the in-memory DomainStore by their ids and asks the synapse service to
 * connect them, returning the string the service produces. Any exception from either lookup or
 * from the service call is rethrown as a BusinessLogicException with the original as its inner
 * exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    /// <summary>
    /// MediatR sends this request to Connect2AbonentsCommandHandler, whose result is the string
    /// from the service.
    /// </summary>
    public class Connect2AbonentsCommand : IRequest<string>
    {
        public string IdAbonent1 { get; set; }
        public string IdAbonent2 { get; set; }

        /// <summary>
        /// Serializes the whole command to JSON after a type-name prefix, for example
        /// Connect2AbonentsCommand: {"IdAbonent1":"a","IdAbonent2":"b"}.
        /// </summary>
        public override string ToString() => $"{nameof(Connect2AbonentsCommand)}: " + JsonConvert.SerializeObject(this);
    }

    public class Connect2AbonentsCommandHandler :
        IRequestHandler<Connect2AbonentsCommand, string>
    {
        private readonly ILogger<Connect2AbonentsCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public Connect2AbonentsCommandHandler(
            ILogger<Connect2AbonentsCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<string> Handle(
            Connect2AbonentsCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                var abonent1 = _domainStore.Abonents.GetById(request.IdAbonent1);
                var abonent2 = _domainStore.Abonents.GetById(request.IdAbonent2);
                // The list holds abonent1 first and abonent2 second. The second argument is passed
                // as null.
                return await _synapseService.CreateConnection(new List<Abonent> { abonent1, abonent2 }, null);
            }
            catch (System.Exception ex)
            {
                // Catches every exception type, including one from a failed lookup.
                throw new BusinessLogicException("Ошибка соединения абонентов", ex);
            }
        }
    }
}
