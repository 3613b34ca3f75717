/*
 * Handles user login as a MediatR request: the validator requires a non-empty login and password,
 * and the handler then runs three stages in a fixed order on the shared DomainStore. First it
 * authenticates through the synapse service and stores the current user. Second it loads the
 * initial state into the store. Third it switches the store to the worked state and starts the
 * notification checker and signal monitoring. The handler only proceeds when the store is
 * NotInited, so a second login fails until the store has been reset.
 */
namespace NorraTo.Application.UseCases.Authorization.Commands
{
    using global::System.Linq;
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

    public class UserLoginCommand : IRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string WorkstationId { get; set; }

        /// <summary>
        /// Serializes a copy whose Password is replaced by a fixed mask, so the returned text never
        /// contains the real password. Login and WorkstationId are copied unchanged.
        /// </summary>
        public override string ToString()
        {
            var convObj = new UserLoginCommand()
            {
                Login = Login,
                Password = "****",
                WorkstationId = WorkstationId
            };

            var json = JsonConvert.SerializeObject(convObj);
            return $"{nameof(UserLoginCommand)}: {json}";
        }
    }

    public class UserLoginCommandHandler : IRequestHandler<UserLoginCommand>
    {
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;
        private readonly ILogger<UserLoginCommandHandler> _logger;
        private readonly SynapseServiceNotifyChecker _synapseServiceNotifyChecker;
        private readonly ILocalPersistentSettings _localPersistentSettings;
        private readonly AbonentSignalMonitoringService _signalMonitoringService;

        public UserLoginCommandHandler(ISynapseService synapseService, DomainStore domainStore, ILogger<UserLoginCommandHandler> logger, SynapseServiceNotifyChecker synapseServiceNotifyChecker, ILocalPersistentSettings localPersistentSettings, AbonentSignalMonitoringService signalMonitoringService)
        {
            _synapseService = synapseService;
            _domainStore = domainStore;
            _logger = logger;
            _synapseServiceNotifyChecker = synapseServiceNotifyChecker;
            _localPersistentSettings = localPersistentSettings;
            _signalMonitoringService = signalMonitoringService;
        }

        public async Task<Unit> Handle(UserLoginCommand request, CancellationToken cancellationToken)
        {
            // This is checked before any service call, so a login attempted on an already
            // initialized store throws without contacting the server.
            if (_domainStore.State.GetState() != StoreState.StateEnum.NotInited)
            {
                throw new BusinessLogicException(
                    "Состояние хранилища уже было проинициализировано. Некорректная ситуация, требуется перезапуск.");
            }

            // A failure here is logged and wrapped with the original as inner exception; the store
            // is not cleared in this stage.
            try
            {
                var currentUser = await _synapseService.LoginAsync(request.Login, request.Password, request.WorkstationId);
                _domainStore.Users.SetCurrentUser(currentUser);
            }
            catch (global::System.Exception e)
            {
                _logger.LogError(e, "Ошибка авторизации");
                throw new BusinessLogicException("Ошибка авторизации", e);
            }

            try
            {
                // Collections are added to the store first, then configuration, tone frequency and
                // active user parameters are applied, all from the same result object.
                var initialStateResult = await _synapseService.GetInitialState();

                _domainStore.Devices.AddList(initialStateResult.Devices);
                _domainStore.Groups.AddList(initialStateResult.Groups);
                _domainStore.IntercomAbonents.AddList(initialStateResult.IntercomAbonents);
                _domainStore.SynIntercomGroups.AddList(initialStateResult.IntercomGroups);
                _domainStore.Boards.AddList(initialStateResult.Boards);
                _domainStore.Users.AddList(initialStateResult.Users);

                _domainStore.ServerConfig.Update(initialStateResult.ServerConfig);
                _domainStore.UserSettings.Update(initialStateResult.UserSettings);
                _domainStore.ChangeToneFrequency(initialStateResult.ControllerToneFrequency);
                _domainStore.ChangeActiveUserParams(initialStateResult.ActiveUserParams);

                // The current board is picked by matching the locally configured id against the
                // loaded boards. With no match the current board stays unset; with two boards
                // sharing that id, SingleOrDefault throws and control goes to the catch below.
                var configuredOperatorBoardId = _localPersistentSettings.GetConfiguredOperatorBoardId();
                var board = initialStateResult.Boards.SingleOrDefault(x => x.Id == configuredOperatorBoardId);
                if (board != null)
                {
                    _domainStore.Boards.SetCurrentBoard(board);
                }
            }
            catch (global::System.Exception e)
            {
                _logger.LogError(e, "Ошибка инициализации начальных данных");
                // Clear is called before rethrowing so the partly filled store is not kept; the
                // caller receives a wrapped exception with the load error inside.
                _domainStore.Clear();

                throw new BusinessLogicException("Ошибка загрузки начальных данных", e);
            }

            try
            {
                // The store is marked as worked before the background parts start; if either start
                // fails, the catch stops the checker, clears the store and rethrows the original
                // exception unwrapped.
                _domainStore.State.SetWorkedState();

                _synapseServiceNotifyChecker.Start();
                await _signalMonitoringService.StartMonitoring();
            }
            catch
            {
                // Passes null as the wait argument, the same value logout passes when the app is
                // not exiting.
                await _synapseServiceNotifyChecker.StopWithWait(null);
                _domainStore.Clear();
                throw;
            }
            
            return Unit.Value;
        }
    }

    /// <summary>
    /// Only Login and Password are checked, so an empty WorkstationId passes validation and reaches
    /// LoginAsync as is.
    /// </summary>
    public class UserLoginCommandValidator : AbstractValidator<UserLoginCommand>
    {
        public UserLoginCommandValidator()
        {
            RuleFor(x => x.Login).NotEmpty().WithMessage("Не указан логин");
            RuleFor(x => x.Password).NotEmpty().WithMessage("Не указан пароль");
        }
    }
}
