/*
 * Turns the Loop test mode of one abonent on or off. The handler clones the stored abonent and
 * adds or removes AbonentTestMode.Loop on the clone depending on Enable. It then hands the clone
 * to ISynapseService.UpdateAbonent, and the stored abonent itself is not changed here.
 */
using NorraTo.Application.Store;
using System.Collections.Generic;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Services.SynapseService;
using Newtonsoft.Json;
using System.Threading;
using NorraTo.Application.Exceptions;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    public class SetLoopForAbonentCommand : IRequest
    {
        public string AbonentId { get; set; }

        public bool Enable { get; set; }

        public override string ToString()
        {
            var serializedThis = JsonConvert.SerializeObject(this);
            return $"{nameof(SetLoopForAbonentCommand)}: {serializedThis}";
        }

        /// <summary>
        /// Two commands are equal when both AbonentId and Enable match. GetHashCode below mixes the
        /// same two fields, so equal commands hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SetLoopForAbonentCommand command &&
                   AbonentId == command.AbonentId && Enable == command.Enable;
        }

        public override int GetHashCode()
        {
            var hashCode = 906094387;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AbonentId);
            hashCode = hashCode * -1521134295 + Enable.GetHashCode();
            return hashCode;
        }
    }

    public class SetLoopForAbonentCommandHandler : IRequestHandler<SetLoopForAbonentCommand>
    {
        private readonly ILogger<SetLoopForAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        public SetLoopForAbonentCommandHandler(ILogger<SetLoopForAbonentCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        public async Task<Unit> Handle(SetLoopForAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The change is made on the clone, not on the object taken from the store.
                var abonent = _domainStore.Abonents.GetById(request.AbonentId).Clone();

                if (request.Enable)
                {
                    abonent.AddTestMode(AbonentTestMode.Loop);
                }
                else
                {
                    abonent.RemoveTestMode(AbonentTestMode.Loop);
                }

                // The update is sent in both branches, whatever test modes the abonent had before.
                await _synapseService.UpdateAbonent(abonent);

                return Unit.Value;
            }
            catch (System.Exception e)
            {
                // The message names the direction of the change and the abonent id, and the
                // original exception stays as the inner exception.
                var msg = request.Enable ? $"Не удалось включить режим петли для абонента {request.AbonentId}" : 
                    $"Не удалось отключить режим петли для абонента {request.AbonentId}";
                throw new BusinessLogicException(msg, e);
            }
        }
    }
}
