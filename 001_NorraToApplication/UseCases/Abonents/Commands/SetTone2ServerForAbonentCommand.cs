/*
 * Turns the Tone2Server test mode of one abonent on or off. The handler clones the abonent found
 * by AbonentId, adds or removes AbonentTestMode.Tone2Server on the clone, and passes it to
 * ISynapseService.UpdateAbonent. The matching validator only requires a non-empty AbonentId, so
 * the abonent's current modes are not checked before the update is sent. Any failure is rethrown
 * as a BusinessLogicException whose message depends on Enable.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Domain.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Команда для подключения залипания SPK_2 к декодеру абонента (Тон СРВ)
    /// </summary>
    public class SetTone2ServerForAbonentCommand: IRequest
    {
        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        public string AbonentId { get; set; }

        /// <summary>
        /// Признак подключения
        /// </summary>
        public bool Enable { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Two commands are equal only when both AbonentId (compared with string ==) and Enable
            // match. An object of any other type, or null, gives false.
            if (!(obj is SetTone2ServerForAbonentCommand that)) return false;
            return AbonentId == that.AbonentId && Enable == that.Enable;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash combines the same two fields that Equals compares, so equal commands
                // hash alike. unchecked makes overflowing multiplications wrap instead of
                // throwing, and EqualityComparer<string>.Default handles a null AbonentId.
                return (906094387 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AbonentId)) * -1521134295 + Enable.GetHashCode();
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(SetTone2ServerForAbonentCommand)}: {json}";
        }
    }

    /// <summary>
    /// Обработчик команды <c>SetTone2ServerForAbonentCommand</c>
    /// </summary>
    public class SetTone2ServerForAbonentCommandHandler : IRequestHandler<SetTone2ServerForAbonentCommand, Unit>
    {
        private readonly ILogger<SetTone2ServerForAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public SetTone2ServerForAbonentCommandHandler(ILogger<SetTone2ServerForAbonentCommandHandler> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <inheritdoc />
        public async Task<Unit> Handle(SetTone2ServerForAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The mode change is applied to this clone, not to the instance held by
                // DomainStore. Only the clone is handed to the synapse service.
                var abonent = _domainStore.Abonents.GetById(request.AbonentId).Clone();
                if (request.Enable)
                {
                    abonent.AddTestMode(AbonentTestMode.Tone2Server);
                }
                else
                {
                    abonent.RemoveTestMode(AbonentTestMode.Tone2Server);
                }

                await _synapseService.UpdateAbonent(abonent);
                return Unit.Value;
            }
            catch (Exception e)
            {
                // Exceptions from the lookup, the mode change or UpdateAbonent are wrapped here,
                // with the original as the inner exception. For example, Enable=false yields the
                // text about switching the mode off for the given AbonentId.
                throw new BusinessLogicException(request.Enable ? $"Не удалось включить Тон СРВ для абонента {request.AbonentId}" : $"Не удалось отключить Тон СРВ для абонента {request.AbonentId}", e);
            }
        }
    }
}
