/*
 * Handles the group command by looking up each id in AbonentIds in DomainStore, collecting the
 * abonent models in request order, and passing them with MainAbonentId to
 * ISynapseService.CreateConnection, returning the connection id it gives back. It matches the
 * conference handler except that a main abonent id is supplied instead of null. Failures of lookup
 * or creation surface as BusinessLogicException, with the cause as the inner exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Communications.Commands
{
    /// <summary>
    /// Задача 'Обработка команды 'Создание группы с заданным ведущим абонентом''
    /// </summary>
    public class ConnectAsGroupWithMainAbonentCommandHandler : IRequestHandler<ConnectAsGroupWithMainAbonentCommand, string>
    {
        private readonly ILogger<ConnectAsGroupWithMainAbonentCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логгирования</param>
        /// <param name="synapseService">Сервис соединения абонентов</param>
        /// <param name="domainStore">Хранилище доменных событии</param>
        public ConnectAsGroupWithMainAbonentCommandHandler(ILogger<ConnectAsGroupWithMainAbonentCommandHandler> logger,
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
        /// <param name="request">Команда создания группы с заданным ведущим абонентом</param>
        /// <param name="cancellationToken">Токен прерывания операции</param>
        /// <returns>Идентификатор соединения</returns>
        public async Task<string> Handle(ConnectAsGroupWithMainAbonentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Holds one model per id in AbonentIds; MainAbonentId is not added to this list
                // here, only passed alongside it.
                var abonents = new System.Collections.Generic.List<Domain.Models.Abonent>();

                foreach(string abonentId in request.AbonentIds)
                {
                    Domain.Models.Abonent abonent = _domainStore.Abonents.GetById(abonentId);
                    abonents.Add(abonent);
                }

                // MainAbonentId is forwarded as given; nothing in this handler ties it to an entry
                // of the list or to the store.
                var localIdConnection = await _synapseService.CreateConnection(abonents, request.MainAbonentId);

                return localIdConnection;
            }
            catch (Exception ex)
            {
                // Every caught exception is wrapped, with a message that marks the group case
                // apart from the conference handler's.
                throw new BusinessLogicException("Ошибка соединения абонентов (группа)", ex);
            }
        }
    }
}
