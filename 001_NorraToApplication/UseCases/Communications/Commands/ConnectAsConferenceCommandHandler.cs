/*
 * Handles the conference command by turning the list of abonent ids into abonent models from
 * DomainStore and asking ISynapseService to create one connection for all of them, returning the
 * string id it yields. No main abonent is passed, which is what sets this apart from the group
 * handler, which passes one. Any exception from lookup or connection creation is rethrown wrapped
 * in BusinessLogicException.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    /// <summary>
    /// Задача 'Обработка команды 'Соединение групп как конференций''
    /// </summary>
    public class ConnectAsConferenceCommandHandler : IRequestHandler<ConnectAsConferenceCommand, string>
    {
        private readonly ILogger<ConnectAsConferenceCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логгирования</param>
        /// <param name="synapseService">Сервис соединения абонентов</param>
        /// <param name="domainStore">Хранилище доменных событии</param>
        public ConnectAsConferenceCommandHandler(ILogger<ConnectAsConferenceCommandHandler> logger,
            ISynapseService synapseService,
            DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <summary>
        /// Метод-обработчик
        /// </summary>
        /// <param name="request">Команда соединения групп как конференции</param>
        /// <param name="cancellationToken">Токен прерывания операции</param>
        /// <returns>Идентификатор соединения</returns>
        public async Task<string> Handle(ConnectAsConferenceCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Models are added in the order of AbonentIds, one per id. The handler does not
                // itself check that the ids exist, are distinct or are free.
                List<Domain.Models.Abonent> abonents = new List<Domain.Models.Abonent>();

                foreach(string abonentId in request.AbonentIds)
                {
                    Domain.Models.Abonent abonent = _domainStore.Abonents.GetById(abonentId);
                    abonents.Add(abonent);
                }

                // Passing null as the second argument means no main abonent is given for this
                // connection.
                var localIdConnection = await _synapseService.CreateConnection(abonents, null);

                return localIdConnection;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, so its cause stays
                // visible to whoever catches this one.
                throw new BusinessLogicException("Ошибка соединения абонентов", ex);
            }
        }
    }
}
