/*
 * Changes an abonent's in and out gain. The handler looks up the abonent in DomainStore by Id,
 * applies both gains to a clone, and sends the clone to ISynapseService.UpdateAbonent only when it
 * differs from the stored abonent. Any failure on the way is rethrown as a BusinessLogicException
 * that carries the original error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Abonents.Commands
{
    /// <summary>
    /// Комманда для изменения усиления сигнала, принимаемого и передаваемого в/из абонентского декодера
    /// </summary>
    public class ChangeAbonentGainCommand : IRequest
    {
        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        /// <value>GUID одного из <c>domainStore.Abonents</c></value>
        public string Id { get; set; }

        /// <summary>
        /// Величина для изменения сигнала, передаваемого в абонентский декодер
        /// </summary>
        public double InGain { get; set; }

        /// <summary>
        /// Величина для изменения сигнала, принимаемого из абонентского декодера
        /// </summary>
        public double OutGain { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // The result is the type name followed by the JSON of the public properties, for
            // example ChangeAbonentGainCommand: {"Id":"a1","InGain":1.5,"OutGain":0.0}.
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(ChangeAbonentGainCommand)}: {json}";
        }
    }

    /// <summary>
    /// Обработчик команды <c>ChangeAbonentGainCommand</c>
    /// </summary>
    public class ChangeAbonentGainCommandHandler : IRequestHandler<ChangeAbonentGainCommand, Unit>
    {
        private readonly ILogger<ChangeAbonentGainCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;

        /// <inheritdoc />
        public ChangeAbonentGainCommandHandler(ILogger<ChangeAbonentGainCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <inheritdoc />
        public async Task<Unit> Handle(ChangeAbonentGainCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // SetGain is called on the clone rather than on the instance held by the store,
                // which is kept as the before-state for the comparison below.
                var currentAbonent = _domainStore.Abonents.GetById(request.Id);
                var updatedAbonent = currentAbonent.Clone();
                updatedAbonent.SetGain(request.InGain, request.OutGain);

                // When the abonent's own Equals reports no difference, no update goes to the
                // synapse service and the command ends early with Unit.Value.
                if (currentAbonent.Equals(updatedAbonent))
                {
                    _logger.LogTrace("Величина для изменения сигнала не изменилась. Заканчиваем выполнение команды");
                    return Unit.Value;
                }
                
                await _synapseService.UpdateAbonent(updatedAbonent);
            }
            catch (Exception e)
            {
                // Exceptions from the lookup, Clone, SetGain or UpdateAbonent all end up here.
                // They are wrapped with the original as the inner exception, so callers see a
                // single exception type.
                throw new BusinessLogicException("Ошибка обновления абонента", e);
            }

            return Unit.Value;
        }
    }
}
