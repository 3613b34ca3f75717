/*
 * Composes only the application layer, with no infrastructure and no login. With it the test
 * checks two refusals made in the mediator pipeline: the store-state check and the login
 * validator.
 */
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.UseCases.Authorization.Commands;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using Xunit;

namespace NorraTo.Tests
{
    public class PipelineRulesTests
    {
        private static IMediator Mediator()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddNorraToApplication(new SignalMonitoringSettings());
            // A new provider on each call, so every test starts from a store that was never logged
            // in.
            return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IMediator>();
        }

        [Fact]
        public async Task Command_before_login_is_refused_by_the_store_state_check()
        {
            var e = await Assert.ThrowsAsync<BusinessLogicException>(() => Mediator().Send(new ShutdownProxyCommand()));
            // The store is still NotInited, so even a shutdown command is refused with this
            // message.
            Assert.Equal("Хранилище не проинициализровано", e.Message);
        }

        [Fact]
        public async Task Login_with_empty_login_is_refused_by_its_validator()
        {
            var e = await Assert.ThrowsAsync<ValidationException>(() => Mediator().Send(new UserLoginCommand { Login = "", Password = "p" }));
            Assert.Contains(e.Errors, x => x.ErrorMessage == "Не указан логин");
        }
    }
}
