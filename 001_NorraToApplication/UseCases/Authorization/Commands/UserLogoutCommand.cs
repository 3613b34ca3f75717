namespace NorraTo.Application.UseCases.Authorization.Commands
{
    using global::System;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using Exceptions;
    using FluentValidation;
    using MediatR;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Services;
    using Services.AbonentSignalMonitoring;
    using Services.SynapseService;
    using Store;

    /// <summary>
    /// Выполнить Logout и остановку Proxy процесса (если IsAppExit == true)
    /// </summary>
    public class UserLogoutCommand : IRequest
    {
        /// <summary>
        /// Выполняется выход из приложения?
        /// </summary>
        public bool IsAppExit { get; set; }

        /// <summary>
        /// Force - выполнить выход, даже, если были exception'ы внутри выполнения. Если false, то было бы exception.
        /// </summary>
        public bool Force { get; set; }

        public override string ToString()
        {
            var json = JsonConvert.SerializeObject(this);
            return $"{nameof(UserLogoutCommand)}: {json}";
        }
    }

    /// <summary>
    /// Stops notifications, signal monitoring and the session in a fixed order, and shuts down the
    /// proxy on app exit. Force decides whether a failing step stops the rest.
    /// </summary>
    public class UserLogoutCommandHandler : IRequestHandler<UserLogoutCommand>
    {
        private readonly ILogger<UserLogoutCommandHandler> _logger;
        private readonly ISynapseService _synapseService;
        private readonly SynapseServiceNotifyChecker _synapseServiceNotifyChecker;
        private readonly DomainStore _domainStore;
        private readonly AbonentSignalMonitoringService _signalMonitoringService;

        public UserLogoutCommandHandler(ILogger<UserLogoutCommandHandler> logger, ISynapseService synapseService, SynapseServiceNotifyChecker synapseServiceNotifyChecker, DomainStore domainStore, AbonentSignalMonitoringService signalMonitoringService)
        {
            _logger = logger;
            _synapseService = synapseService;
            _synapseServiceNotifyChecker = synapseServiceNotifyChecker;
            _domainStore = domainStore;
            _signalMonitoringService = signalMonitoringService;
        }

        public async Task<Unit> Handle(UserLogoutCommand request, CancellationToken cancellationToken)
        {
            // With no session only the proxy shutdown on app exit is done. Its exception
            // propagates unwrapped unless Force is set, and the store is not cleared here.
            if (_domainStore.State.GetState() == StoreState.StateEnum.NotInited)
            {
                // Если нет активнтной сессии пользователя, то всё равно всё хорошо.
                // Надо только shutdown сделать, если есть Proxy процесс запущенный
                try
                {
                    if (request.IsAppExit)
                    {
                        await _synapseService.ShutdownProxyAsync();
                    }
                }
                catch (Exception e)
                {
                    // Кинуть exception, если не было Force
                    if (!request.Force)
                    {
                        throw;
                    }

                    _logger.LogError(e, "Ошибка выполнения оперции ShutdownProxy при выходе (Force=true).");
                }

                return Unit.Value;
            }

            // Each step has its own try. With Force a failure is logged and the next step still
            // runs. Without Force the first failure skips the remaining steps, leaves the store
            // uncleared, and surfaces wrapped as BusinessLogicException. The notify checker gets a
            // one-second wait on app exit and null otherwise.
            try
            {
                // Важная последовательность выполнения. Сначала надо закрыть соединения уведомлений, затем сделать Logout в SynapseService (он закроет своё соединение уведомл.), а затем сделать выход из приложения
                try
                {
                    // Завершить ожидание Notify 
                    await _synapseServiceNotifyChecker.StopWithWait(request.IsAppExit ? (TimeSpan?)TimeSpan.FromSeconds(1) : null);
                }
                catch (Exception e)
                {
                    // Кинуть exception, если не было Force
                    if (!request.Force)
                    {
                        throw;
                    }

                    _logger.LogError(e, "Ошибка остановки нотификаций при выходе (Force=true).");
                }

                try
                {
                    // Monitoring is stopped after the notification checker and before LogoutAsync,
                    // keeping the order described above.
                    await _signalMonitoringService.StopMonitoring();
                }
                catch (Exception e)
                {
                    // Кинуть exception, если не было Force
                    if (!request.Force)
                    {
                        throw;
                    }

                    _logger.LogError(e, "Ошибка остановки обработки уровней сигналов при выходе (Force=true).");
                }

                try
                {
                    // Выход из учётки
                    await _synapseService.LogoutAsync();
                }
                catch (Exception e)
                {
                    // Кинуть exception, если не было Force
                    if (!request.Force)
                    {
                        throw;
                    }

                    _logger.LogError(e, "Ошибка выполнения оперции Logout при выходе (Force=true).");
                }

                try
                {
                    // Завершить процесс Proxy
                    if (request.IsAppExit)
                    {
                        await _synapseService.ShutdownProxyAsync();
                    }
                }
                catch (Exception e)
                {
                    // Кинуть exception, если не было Force
                    if (!request.Force)
                    {
                        throw;
                    }

                    _logger.LogError(e, "Ошибка выполнения оперции ShutdownProxy при выходе (Force=true).");
                }

                // Очистить хранилище
                _domainStore.Clear();
            }
            catch (Exception exception)
            {
                throw new BusinessLogicException("Ошибка выхода", exception);
            }

            return Unit.Value;
        }
    }



    /// <summary>
    /// Has no rules, so every logout command passes validation.
    /// </summary>
    public class UserLogoutCommandValidator : AbstractValidator<UserLogoutCommand>
    {
        public UserLogoutCommandValidator()
        {
        }
    }
}
