/*
 * Exercises system jobs through MediatR against a StandIn after LogIn: intercom technical calls
 * and their validators, loading the licence into DomainStore, and redundancy configuration, state
 * and version per server. Most tests resolve IMediator and DomainStore from the provider that
 * LogIn returns, send commands, then check the store or the command's result. Redundancy commands
 * return an error text, alone or paired with a value, and a null error means success. The last
 * test leaves StandIn aside and points SynapseSystemClient at a local HttpListener that replays
 * canned replies in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Intercom.Commands;
using NorraTo.Application.UseCases.License.Commands;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using NorraTo.Domain.Models;
using NorraTo.Domain.Models.Redundancy;
using NorraTo.Domain.Models.Redundancy.Enums;
using NorraTo.Infrastructure.SynapseServiceClient;
using Xunit;

namespace NorraTo.Tests
{
    public class SystemJobsTests
    {
        [Fact]
        public async Task J21_technical_calls_change_the_intercom_abonents_call_state()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            await mediator.Send(new IntercomCallCommand { Id = "icom-dev-1" });
            // Call state is read back from DomainStore through StandIn.Eventually with a
            // condition, not asserted straight after Send.
            await StandIn.Eventually(() => store.IntercomAbonents.GetById("icom-dev-1").CallState == IntercomCallState.OutCall);
            await mediator.Send(new IntercomHangCommand { Id = "icom-dev-1" });
            await StandIn.Eventually(() => store.IntercomAbonents.GetById("icom-dev-1").CallState == IntercomCallState.Off);

            await mediator.Send(new IntercomCallCommand { Id = "icom-dev-1" });
            await mediator.Send(new IntercomCallCommand { Id = "icom-disp" });
            // The All check passes only if icom-dev-1 and icom-disp make up the store's whole list
            // of abonents, since every abonent must be in OutCall.
            await StandIn.Eventually(() => store.IntercomAbonents.All(a => a.CallState == IntercomCallState.OutCall));
            await mediator.Send(new IntercomHangAllCommand());
            await StandIn.Eventually(() => store.IntercomAbonents.All(a => a.CallState == IntercomCallState.Off));
            // Nothing is asserted here: the test only needs the tone command to complete without
            // throwing.
            await mediator.Send(new IntercomTurnToneCommand { ToneEnable = true });
        }

        [Fact]
        public async Task J29_the_licence_without_a_key_reaches_the_store()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();

            await program.GetRequiredService<IMediator>().Send(new LoadLicenseCommand());

            var license = program.GetRequiredService<DomainStore>().License.License;
            Assert.Equal("", license.KeyId);
            Assert.Empty(license.LicenseInfoItems);
        }

        [Fact]
        public async Task J30_redundancy_config_and_state_are_kept_per_server_and_the_version_is_read()
        {
            using var standIn = new StandIn();
            var mediator = (await standIn.LogIn()).GetRequiredService<IMediator>();

            // The command yields a tuple of error and config, deconstructed so the error can be
            // checked before the config is used.
            var (error, config) = await mediator.Send(new GetRedundancyConfigCommand { Server = RedundancyRole.B });
            Assert.Null(error);
            Assert.Equal(RedundancyRole.B, config.RedundancyRole);
            // B's config is edited in place and sent back whole, so any fields left untouched keep
            // the values just read.
            config.OperationMode = ServerRunningMode.Standalone;
            config.RedundancyPort = 6000;
            Assert.Null(await mediator.Send(new SetRedundancyConfigCommand { Server = RedundancyRole.B, RedundancyConfig = config }));
            Assert.Null(await mediator.Send(new SetRedundancyStateCommand { Server = RedundancyRole.B, RedundancyParams = new RedundancyParams { ServerState = ServerState.Inactive } }));

            var b = (await mediator.Send(new GetRedundancyConfigCommand { Server = RedundancyRole.B })).config;
            // A is read after B was changed, so its unchanged Redundancy mode and Active state
            // show that writes to B did not touch A.
            var a = (await mediator.Send(new GetRedundancyConfigCommand { Server = RedundancyRole.A })).config;
            Assert.Equal((RedundancyRole.B, ServerRunningMode.Standalone, 6000), (b.RedundancyRole, b.OperationMode, b.RedundancyPort));
            Assert.Equal((RedundancyRole.A, ServerRunningMode.Redundancy), (a.RedundancyRole, a.OperationMode));
            Assert.Equal(ServerState.Inactive, (await mediator.Send(new GetRedundancyStateCommand { Server = RedundancyRole.B })).state.ServerState);
            Assert.Equal(ServerState.Active, (await mediator.Send(new GetRedundancyStateCommand { Server = RedundancyRole.A })).state.ServerState);
            Assert.Equal("0.0.0-stand-in", (await mediator.Send(new GetServerVersionCommand { Server = RedundancyRole.A })).version.BuildVersion);
        }

        [Fact]
        public async Task Intercom_validators_refuse_unknown_abonents_and_a_hang_up_without_a_call()
        {
            using var standIn = new StandIn();
            var mediator = (await standIn.LogIn()).GetRequiredService<IMediator>();

            // Each command is typed as object, so mediator.Send(object) dispatches it by its
            // runtime type to the matching handler and validator.
            foreach (var (command, message) in new (object, string)[]
            {
                (new IntercomCallCommand { Id = "" }, "Не указан идентификатор абонента для технического соединения"),
                (new IntercomCallCommand { Id = "icom-9" }, "Абонент для технического соединения с заданным идентификатором не найден"),
                (new IntercomHangCommand { Id = "icom-dev-1" }, "С данным абонентом нет соединения"),
            })
            {
                // FluentValidation throws ValidationException before the handler runs, and among
                // its errors one must carry exactly the expected message.
                var e = await Assert.ThrowsAsync<ValidationException>(() => mediator.Send(command));
                Assert.Contains(e.Errors, x => x.ErrorMessage == message);
            }
        }

        [Fact]
        public async Task Redundancy_server_refusal_comes_back_as_its_error_text_and_changes_nothing()
        {
            using var standIn = new StandIn();
            var mediator = (await standIn.LogIn()).GetRequiredService<IMediator>();

            // The value 9 cast to ServerState is sent to B, and the assertions below expect the
            // server to refuse it.
            var error = await mediator.Send(new SetRedundancyStateCommand { Server = RedundancyRole.B, RedundancyParams = new RedundancyParams { ServerState = (ServerState)9 } });

            // The refusal reaches the caller as error text that holds the HTTP status, not as an
            // exception.
            Assert.Contains("Status: 422", error);
            // B reads back Standby, its state in a freshly started StandIn, so the refused write
            // changed nothing.
            Assert.Equal(ServerState.Standby, (await mediator.Send(new GetRedundancyStateCommand { Server = RedundancyRole.B })).state.ServerState);
        }

        [Fact]
        public async Task Redundancy_put_answered_with_no_content_is_success_and_an_error_without_json_comes_back_as_text()
        {
            // A free port is taken so the listener prefix does not clash with other listeners.
            var url = $"http://127.0.0.1:{StandIn.FreePort()}/";
            using var server = new HttpListener { Prefixes = { url } };
            server.Start();
            // The replies are served in queue order, one per request: 204 with no body, 500 with
            // an empty body, then 502 with plain text.
            var answers = new Queue<(int status, string body)>(new[] { (204, ""), (500, ""), (502, "Bad Gateway") });
            _ = Task.Run(async () =>
            {
                // An answer is dequeued before waiting for its request, so the loop ends after the
                // third reply instead of waiting for a fourth request.
                while (answers.TryDequeue(out var answer))
                {
                    var c = await server.GetContextAsync();
                    c.Response.StatusCode = answer.status;
                    await c.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer.body));
                    // Closing the response ends the body, so the client's read can finish.
                    c.Response.Close();
                }
            });
            // Only server A's URL is set, so every call below targets role A.
            var client = new SynapseSystemClient(new SynapseClientSettings { RedundancyServerAUrl = url });
            var active = new RedundancyParams { ServerState = ServerState.Active };

            // A 204 with no content counts as success and gives a null error.
            Assert.Null(await client.PutRedundancyParams(RedundancyRole.A, active));
            Assert.Contains("Status: 500", await client.PutRedundancyParams(RedundancyRole.A, active));
            // A body that is not JSON comes back as its raw text, here the phrase Bad Gateway.
            Assert.Contains("Bad Gateway", await client.PutRedundancyParams(RedundancyRole.A, active));
        }
    }
}
