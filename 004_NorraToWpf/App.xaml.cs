/*
 * Builds the dependency injection container from the app settings, keeps one service scope for the
 * whole run, and drives the cycle of login, a window chosen by role, logout and exit. OnStartup
 * loads the static SystemSettings, registers the application, infrastructure, windows and view
 * models, then opens the login dialog. An admin gets MainWindow; any other role gets
 * OperatorWindow for a selected board. Logout closes the current window without exiting and shows
 * the login again. Cancelling the login or closing the window sends a final logout with IsAppExit
 * and shuts the application down.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Authorization.Commands;
using NorraTo.Application.UseCases.Boards.Commands;
using NorraTo.Domain.Models;
using NorraTo.Infrastructure;
using NorraTo.Infrastructure.SynapseServiceClient;
using NorraTo.Wpf.ViewModels;

namespace NorraTo.Wpf
{
    /// <summary>
    /// Запуск программы: корень композиции, вход, выбор окна по роли, смена пользователя и выход.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Root container; it is disposed in OnExit after the scope.
        /// </summary>
        private ServiceProvider _serviceProvider;
        /// <summary>
        /// Every Resolve call goes through this scope, so scoped services such as DomainStore and
        /// ViewModelFactory keep one instance across all logins and logouts.
        /// </summary>
        private IServiceScope _scope;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Runs before the container is built. A missing or malformed setting throws here and
            // stops startup.
            LoadSystemSettings();

            var settings = ConfigurationManager.AppSettings;
            var services = new ServiceCollection();
            services.AddLogging();
            // A missing or non-numeric SignalMonitoringPort makes int.Parse throw during startup.
            services.AddNorraToApplication(new SignalMonitoringSettings
            {
                IpAddr = settings["SignalMonitoringIpAddr"],
                Port = int.Parse(settings["SignalMonitoringPort"])
            });
            // bool.Parse accepts only "true" or "false", in any letter case. Any other value
            // throws.
            services.AddNorraToInfrastructure(new SynapseClientSettings
            {
                Url = settings["SynapseUrl"],
                UseUdpListenerStub = bool.Parse(settings["UseUdpListenerStub"]),
                RedundancyServerAUrl = settings["RedundancyServerAUrl"],
                RedundancyServerBUrl = settings["RedundancyServerBUrl"]
            });
            services.AddTransient<LoginWindow>();
            services.AddTransient<MainWindow>();
            // Scoped, so every window in the run shares one factory instance.
            services.AddScoped<ViewModelFactory>();
            services.AddTransient<ConnectionsVM>();
            services.AddTransient<LogVM>();
            services.AddTransient<LicenseVM>();
            services.AddTransient<SettingsVM>();
            // Окно оператора: панель контроля (фабрике групп нужен неуниверсальный ILogger)
            services.AddTransient(sp => new OperatorMonitoringGroupVMFactory(sp.GetRequiredService<ILogger<OperatorMonitoringVM>>(), sp.GetRequiredService<IMediator>()));
            services.AddTransient<OperatorMonitoringGroupsRebuilder>();
            // Окно администратора: матрица и панель контроля (фабрике групп нужен неуниверсальный ILogger;
            // AdminMonitoringVM создаёт ViewModelFactory.CreateAdminMonitoringVM - ему нужен обработчик выбора ячейки)
            services.AddTransient<MatrixVM>();
            services.AddTransient(sp => new AdminMonitoringGroupVMFactory(sp.GetRequiredService<ILoggerFactory>().CreateLogger<AdminMonitoringGroupVMFactory>(), sp.GetRequiredService<IMediator>()));
            services.AddTransient<AdminMonitoringGroupsRebuilder>();

            _serviceProvider = services.BuildServiceProvider();
            // Runs on the finished root provider, before the long-lived scope is created.
            _serviceProvider.ConfigureNorraToInfrastructure();

            // DomainStore, ISynapseService, SynapseServiceNotifyChecker и AbonentSignalMonitoringService - Scoped:
            // одна область на всё время работы программы.
            _scope = _serviceProvider.CreateScope();

            // Starts with no prefilled credentials. Logout calls the same method with the old
            // login and password.
            ShowLogin(null, null);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The scope is disposed first, releasing scoped services before the root provider that
            // owns the singletons.
            _scope?.Dispose();
            _serviceProvider?.Dispose();
            base.OnExit(e);
        }

        private static void LoadSystemSettings()
        {
            var settings = ConfigurationManager.AppSettings;
            SystemSettings.AppName = settings["AppName"];
            SystemSettings.AppVersion = settings["AppVersion"];
            SystemSettings.WorkstationId = settings["WorkstationId"];
            SystemSettings.MaxColCountMatrix = int.Parse(settings["MaxColCountMatrix"]);
            SystemSettings.MaxRowCountMatrix = int.Parse(settings["MaxRowCountMatrix"]);
            SystemSettings.MaxItemCountMatrix = int.Parse(settings["MaxItemCountMatrix"]);
            SystemSettings.MaxColCountMonitoring = int.Parse(settings["MaxColCountMonitoring"]);
            SystemSettings.MaxRowCountMonitoring = int.Parse(settings["MaxRowCountMonitoring"]);
            SystemSettings.MaxItemCountMonitoring = int.Parse(settings["MaxItemCountMonitoring"]);
            SystemSettings.MinColCountMonitoring = int.Parse(settings["MinColCountMonitoring"]);
            // The invariant culture fixes the format, so "00:00:30" always means 30 seconds.
            SystemSettings.SelectionTimeout = TimeSpan.Parse(settings["SelectionTimeout"], CultureInfo.InvariantCulture);
            SystemSettings.ConnectedSelectionTimeout = TimeSpan.Parse(settings["ConnectedSelectionTimeout"], CultureInfo.InvariantCulture);
            // The invariant culture keeps the dot as the decimal separator, so "1.5" parses the
            // same under any system locale.
            SystemSettings.OperatorMatrixScrollSpeed = double.Parse(settings["OperatorMatrixScrollSpeed"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// GetRequiredService throws if T is not registered. Transient windows are new on each
        /// call; scoped services are the same instance on each call.
        /// </summary>
        private T Resolve<T>()
        {
            return _scope.ServiceProvider.GetRequiredService<T>();
        }

        /// <summary>
        /// async void because it is started from OnStartup and from Logout, which do not wait for
        /// it.
        /// </summary>
        private async void ShowLogin(string login, string password)
        {
            // UserLoginCommand сам запускает SynapseServiceNotifyChecker и AbonentSignalMonitoringService.
            var loginWindow = Resolve<LoginWindow>();
            loginWindow.Fill(login, password);
            // ShowDialog returns false or null when the dialog is cancelled or closed. Only true
            // continues; anything else exits the program.
            if (loginWindow.ShowDialog() != true)
            {
                await ExitAsync();
                return;
            }

            // Admin opens the main window. Every other role goes to the operator window.
            if (Resolve<DomainStore>().Users.Current.Role == UserRole.Admin)
            {
                ShowMainWindow();
            }
            else
            {
                await ShowOperatorWindow();
            }
        }

        private void ShowMainWindow()
        {
            var mainWindow = Resolve<MainWindow>();
            // The lambda captures mainWindow, so Logout can close this exact window.
            mainWindow.OnLogout += (oldLogin, oldPwd) => Logout(mainWindow, oldLogin, oldPwd);
            // Closing the shell exits the program; Logout unsubscribes first so that its own Close
            // does not trigger the exit.
            mainWindow.Closed += Shell_Closed;
            this.MainWindow = mainWindow;
            mainWindow.Show();
        }

        private async Task ShowOperatorWindow()
        {
            var store = Resolve<DomainStore>();
            try
            {
                // Поле, настроенное на этом рабочем месте (GetConfiguredOperatorBoardId), выбирает уже UserLoginCommand;
                // если его нет - берётся первое.
                if (store.Boards.Current == null && store.Boards.Count > 0)
                {
                    // With boards A and B and none current, board A's Id is sent.
                    await Resolve<IMediator>().Send(new SetBoardForUseCommand { BoardId = store.Boards.First().Id });
                }
            }
            catch (ValidationException ex)
            {
                // The error is shown and execution continues to the check below, which decides
                // whether the window can open.
                ShowError(ex.Message);
            }
            catch (BusinessLogicException ex)
            {
                ShowError(ex.Message);
            }

            if (store.Boards.Current == null)
            {
                ShowError("Для рабочего места не задана конфигурация поля оператора.");
                // There is no window yet, so null is passed: the user is logged out and the login
                // dialog opens empty.
                Logout(null, null, null);
                return;
            }

            var operatorMatrixManager = Resolve<ViewModelFactory>().CreateOperatorMatrixManager(store.Boards.Current);
            // Created directly rather than from the container, because it needs the store and the
            // manager built for this board.
            var operatorWindow = new OperatorWindow(store, operatorMatrixManager);
            operatorWindow.OnLogout += (oldLogin, oldPwd) => Logout(operatorWindow, oldLogin, oldPwd);
            operatorWindow.Closed += Shell_Closed;
            this.MainWindow = operatorWindow;
            operatorWindow.Show();
        }

        private async void Logout(Window window, string oldLogin, string oldPwd)
        {
            try
            {
                // Обработчик UserLogoutCommand сам останавливает уведомления и мониторинг сигналов.
                await Resolve<IMediator>().Send(new UserLogoutCommand { IsAppExit = false, Force = false });
            }
            catch (BusinessLogicException ex)
            {
                ShowError(ex.Message);
                // If logout fails, the user stays logged in and the window stays open.
                return;
            }

            if (window != null)
            {
                // The handler is detached first, or Close would run ExitAsync and end the
                // application.
                window.Closed -= Shell_Closed;
                window.Close();
            }

            // The old credentials come from the closed window and prefill the login dialog.
            ShowLogin(oldLogin, oldPwd);
        }

        private async void Shell_Closed(object sender, EventArgs e)
        {
            // async void because event handlers must return void.
            await ExitAsync();
        }

        private async Task ExitAsync()
        {
            try
            {
                // При IsAppExit обработчик выхода сам останавливает Proxy (ShutdownProxyAsync) - и с активной сессией,
                // и без неё; ShutdownProxyCommand повторил бы это, а без сессии его не пропускает StoreStateCheckerBehaviour.
                await Resolve<IMediator>().Send(new UserLogoutCommand { IsAppExit = true, Force = true });
            }
            catch (BusinessLogicException ex)
            {
                // The error is only reported; Shutdown still runs below.
                ShowError(ex.Message);
            }

            // Ends the application, and OnExit then disposes the scope and provider.
            Shutdown();
        }

        private static void ShowError(string message)
        {
            // The message box uses the configured AppName as its caption.
            MessageBox.Show(message, SystemSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
