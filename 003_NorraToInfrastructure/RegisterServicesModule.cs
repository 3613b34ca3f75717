/*
 * Registers the infrastructure services in the dependency injection container, then turns on REST
 * client tracing through the registered interceptor. AddNorraToInfrastructure runs while the
 * service collection is being built. ConfigureNorraToInfrastructure runs on the built provider,
 * since it resolves the tracer from there. The settings object is shared as a singleton, while the
 * clients, the tracer and the helpers are registered as scoped.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Rest;
using Microsoft.Rest.TransientFaultHandling;
using NorraTo.Application.Infrastructure.AbonentSignalLevelsListener;
using NorraTo.Application.Services;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Infrastructure.SynapseServiceClient;

namespace NorraTo.Infrastructure
{
    public static class RegisterServicesModule
    {
        public static void AddNorraToInfrastructure(
            this IServiceCollection services,
            SynapseClientSettings synapseSettings)
        {
            services.AddSingleton(synapseSettings);
            services.AddScoped<ISynapseService, SynapseClient>();
            services.AddScoped<IServiceClientTracingInterceptor, AutorestTracer>();
            services.AddScoped<ILocalPersistentSettings, LocalPersistentSettings>();
            services.AddScoped<ITransientErrorDetectionStrategy, SynapseTransientErrorDetectionStrategy>();
            services.AddScoped<ISynapseSystemClient, SynapseSystemClient>();

            // The settings flag picks the signal level listener. When UseUdpListenerStub is true,
            // the fake listener is registered instead of the UDP one, and every consumer of
            // ISignalLevelListener gets that same choice.
            if (synapseSettings.UseUdpListenerStub)
            {
                services.AddScoped<ISignalLevelListener, FakeSignalLevelListener>();
            }
            else
            {
                services.AddScoped<ISignalLevelListener, UdpSignalLevelListener>();
            }
        }

        public static void ConfigureNorraToInfrastructure(
            this IServiceProvider serviceProvider)
        {
            var tracer = serviceProvider.GetRequiredService<IServiceClientTracingInterceptor>();
            // Tracing is switched on for the whole process and this resolved interceptor is added
            // to it, so later AutoRest client calls report to this one tracer instance.
            ServiceClientTracing.IsEnabled = true;
            ServiceClientTracing.AddTracingInterceptor(tracer);
        }
    }
}
