/*
 * Covers login, logout, changes coming from another session, and the notify poller's recovery, all
 * against the StandIn server. Most tests log in through StandIn and then read the DomainStore. One
 * test scripts a 401 response with a bare HttpListener. Another stops the program's notify checker
 * and starts a new one whose service is wrapped by FirstPollFails, so that checker's first poll
 * times out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Authorization.Commands;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using NorraTo.Infrastructure.SynapseServiceClient;
using Xunit;

namespace NorraTo.Tests
{
    public class SessionJobsTests
    {
        [Fact]
        public async Task J1_login_fills_the_store_from_the_server()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();

            // After login the store is Worked and holds the server's three devices, six abonents,
            // both users and a single board, Simple.
            Assert.Equal(StoreState.StateEnum.Worked, store.State.GetState());
            Assert.Equal("admin", store.Users.Current.Login);
            Assert.Equal(3, store.Devices.Count());
            Assert.Equal(6, store.Abonents.Count);
            Assert.Equal(new[] { "admin", "oper" }, store.Users.Select(u => u.Login).OrderBy(x => x));
            Assert.Equal("Simple", Assert.Single(store.Boards).Title);
        }

        [Fact]
        public async Task J1_login_with_a_wrong_password_is_refused_with_the_clients_message()
        {
            using var standIn = new StandIn();
            // Composed without logging in, so the store starts NotInited and must still be
            // NotInited after the refusal.
            var program = standIn.Compose();

            var e = await Assert.ThrowsAsync<BusinessLogicException>(() =>
                program.GetRequiredService<IMediator>().Send(new UserLoginCommand { Login = "admin", Password = "wrong", WorkstationId = "test" }));

            // The client's message is on the inner exception, which the BusinessLogicException
            // wraps.
            Assert.Equal("Некорректный логин/пароль", e.InnerException.Message);
            Assert.Equal(StoreState.StateEnum.NotInited, program.GetRequiredService<DomainStore>().State.GetState());
        }

        [Fact]
        public async Task J1_login_refused_as_unauthorized_is_refused_with_that_error()
        {
            // The listener answers only the first request, with 401 and a JSON body; the client is
            // built directly, with no logger.
            var url = $"http://127.0.0.1:{StandIn.FreePort()}/";
            using var server = new HttpListener { Prefixes = { url } };
            server.Start();
            _ = Task.Run(async () =>
            {
                var c = await server.GetContextAsync();
                c.Response.StatusCode = 401;
                await c.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"Title\":\"Доступ запрещён\",\"Status\":401}"));
                c.Response.Close();
            });

            var e = await Assert.ThrowsAsync<SynapseCallErrorException>(() =>
                new SynapseClient(new SynapseClientSettings { Url = url }, null).LoginAsync("admin", "admin", "test"));

            // The exception's HttpStatusCode and Message come from the response status and the
            // body's Title field.
            Assert.Equal((401, "Доступ запрещён"), (e.HttpStatusCode, e.Message));
        }

        [Fact]
        public async Task J2_logout_empties_the_store_and_exit_shuts_the_proxy_down()
        {
            // Declared outside the using so the same mediator can still be used after the server
            // has been killed.
            IMediator mediator;
            using (var standIn = new StandIn())
            {
                var program = await standIn.LogIn();
                mediator = program.GetRequiredService<IMediator>();
                var store = program.GetRequiredService<DomainStore>();

                // A plain logout puts the store back to NotInited and empties it; a command sent
                // afterwards is refused as if it came before login.
                await mediator.Send(new UserLogoutCommand { IsAppExit = false, Force = false });

                Assert.Equal(StoreState.StateEnum.NotInited, store.State.GetState());
                Assert.Empty(store.Devices);
                var e = await Assert.ThrowsAsync<BusinessLogicException>(() => mediator.Send(new ShutdownProxyCommand()));
                Assert.Equal("Хранилище не проинициализровано", e.Message);
            }

            // The server is gone: a plain logout calls nothing, an exit still asks it to shut the proxy down.
            await mediator.Send(new UserLogoutCommand());
            // With Force also set, the exit logout completes even though its server call cannot
            // succeed.
            await Assert.ThrowsAsync<HttpRequestException>(() => mediator.Send(new UserLogoutCommand { IsAppExit = true }));
            await mediator.Send(new UserLogoutCommand { IsAppExit = true, Force = true });
        }

        [Fact]
        public async Task J3_a_change_made_by_another_session_reaches_the_store()
        {
            using var standIn = new StandIn();
            var admin = (await standIn.LogIn()).GetRequiredService<DomainStore>();
            // Two sessions on one server; oper's connection can reach admin's store only through a
            // notification.
            var oper = await standIn.LogIn("oper", "oper");

            var id = await oper.GetRequiredService<IMediator>().Send(new Connect2AbonentsCommand { IdAbonent1 = "abn-1-1", IdAbonent2 = "abn-2-1" });

            await StandIn.Eventually(() => admin.Abonents.GetById("abn-2-1").Communication?.Id == id);
            // UserCreated names the user whose session made the connection.
            Assert.Equal("oper", admin.Abonents.GetById("abn-1-1").Communication.UserCreated);
        }

        [Fact]
        public async Task Store_returns_to_worked_when_the_notify_poll_recovers_from_a_temporary_error()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();
            // Stops the program's own notify poller, so only the checker built below polls the
            // store.
            await program.GetRequiredService<SynapseServiceNotifyChecker>().StopWithWait(null);
            // DispatchProxy generates an ISynapseService that routes every call to
            // FirstPollFails.Invoke. Create returns the interface, so Target is set through a
            // cast.
            var service = DispatchProxy.Create<ISynapseService, FirstPollFails>();
            ((FirstPollFails)(object)service).Target = program.GetRequiredService<ISynapseService>();
            using var checker = new SynapseServiceNotifyChecker(program.GetRequiredService<ILogger<SynapseServiceNotifyChecker>>(), service, store);

            checker.Start();
            // The first poll's TimeoutException puts the store into TempError.
            await StandIn.Eventually(() => store.State.GetState() == StoreState.StateEnum.TempError);
            await Task.Delay(5000); // the checker waits this long after a temporary error before it polls again
            // The error message clears once a later poll succeeds, and the store is then expected
            // to be Worked again.
            await StandIn.Eventually(() => store.State.ErrorMessage == null);

            Assert.Equal(StoreState.StateEnum.Worked, store.State.GetState());
        }

        /// <summary>The program's Synapse service whose first notify poll times out.</summary>
        public class FirstPollFails : DispatchProxy
        {
            /// <summary>
            /// The program's real service, which receives every call except the first
            /// GetNotifications.
            /// </summary>
            public ISynapseService Target;
            private int _polls;

            /// <summary>
            /// Interlocked.Increment keeps the count correct across threads. Only poll number 1
            /// returns a faulted task; later polls and every other method are forwarded to Target
            /// by reflection.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == nameof(ISynapseService.GetNotifications) && Interlocked.Increment(ref _polls) == 1
                    ? Task.FromException<List<NotifyBase>>(new TimeoutException())
                    : method.Invoke(Target, args);
        }
    }
}
