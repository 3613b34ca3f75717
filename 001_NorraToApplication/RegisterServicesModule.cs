/*
 * Registers the application layer in a dependency injection container. It adds the MediatR
 * handlers and FluentValidation validators found in this assembly, four pipeline behaviours that
 * wrap every request, scoped store and checker services, and the signal monitoring services with
 * settings supplied by the caller. AddNorraToApplication is the entry point and calls the other
 * two registration methods.
 */
using System.Reflection;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Behaviour;
using NorraTo.Application.Services;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Store;

namespace NorraTo.Application
{
    /// <summary>
    /// Расширение для IServiceCollection, регистрирующее слой Application
    /// </summary>
    public static class RegisterServicesModule
    {
        public static void AddNorraToApplication(this IServiceCollection services, 
                                                       SignalMonitoringSettings monitoringSettings)
        {
            var assembly = typeof(RegisterServicesModule).Assembly;

            services.AddMediatR(assembly);
            // MediatR runs behaviours in the order they are registered, so logging wraps
            // validation, and validation wraps the store and session checks that run before the
            // handler.
            services.AddCommonBehaviorsModule();
            services.AddValidatorsFromAssemblies(new[] { assembly }, ServiceLifetime.Transient);

            services.AddScoped<DomainStore>();
            services.AddScoped<SynapseServiceNotifyChecker>();

            services.AddAbonentSignalMonitoringService(monitoringSettings);
        }

        private static void AddAbonentSignalMonitoringService(this IServiceCollection services, SignalMonitoringSettings monitoringSettings)
        {
            // The settings object passed in is itself registered, so every scope resolves that
            // same instance.
            services.AddSingleton(monitoringSettings);
            services.AddScoped<ISignalLevelsUpdater, SignalLevelsUpdater>();
            services.AddScoped<AbonentSignalMonitoringService>();
        }

        public static void AddCommonBehaviorsModule(this IServiceCollection services)
        {
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(RequestLoggingBehavior<,>));
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(RequestValidationBehavior<,>));
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(StoreStateCheckerBehaviour<,>));
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(StaleSessionCheckerBehaviour<,>));
        }
    }
}
