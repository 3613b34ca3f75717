/*
 * Runs the abonent jobs J10–J17 from start to finish. Each test creates its own StandIn, awaits
 * LogIn to get the service provider, and takes IMediator and DomainStore from it. It then sends
 * one or more commands and passes StandIn.Eventually a predicate over abonents or devices read
 * back from DomainStore. When a test sends a second command, it first waits for the first one to
 * show in the store, so the final check covers both changes. Tests share no state, because each
 * StandIn is disposed by its using declaration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Application.UseCases.Groups.Commands;
using NorraTo.Domain.Models;
using Xunit;

namespace NorraTo.Tests
{
    public class AbonentJobsTests
    {
        [Fact]
        public async Task J10_abonent_mode_is_set()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();

            await program.GetRequiredService<IMediator>().Send(new SetAbonentModeCommand { Id = "abn-1-1", Mode = AbonentMode.Listener });

            // This predicate is the test's only check: it holds once abn-1-1 reads back from the
            // store with Mode Listener.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Mode == AbonentMode.Listener);
        }

        [Fact]
        public async Task J11_alias_and_comment_are_changed()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            await mediator.Send(new ChangeAbonentAliasCommand { Id = "abn-1-1", Alias = "Пост 1" });
            // Waiting for the alias before sending the comment keeps the two changes in order. The
            // final Assert.Equal can then show that changing the comment left the alias as it was.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Alias == "Пост 1");
            await mediator.Send(new ChangeAbonentCommentCommand { Id = "abn-1-1", Comment = "у входа" });

            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Comment == "у входа");
            Assert.Equal("Пост 1", store.Abonents.GetById("abn-1-1").Alias);
        }

        [Fact]
        public async Task J12_gain_is_changed()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();

            // Gains may be negative: OutGain -6 goes with InGain 3, and the property pattern below
            // checks both values on the same abonent read.
            await program.GetRequiredService<IMediator>().Send(new ChangeAbonentGainCommand { Id = "abn-1-1", InGain = 3, OutGain = -6 });

            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1") is { InGain: 3, OutGain: -6 });
        }

        [Fact]
        public async Task J14_abonent_and_device_are_reordered()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // as MatrixVM's drop: the dragged item goes after the target
            await mediator.Send(new ChangeAbonentOrderNumberCommand { Id = "abn-1-1", OrderNumber = store.Abonents.GetById("abn-1-2").OrderNumber + 1 });
            // dev-1 is moved the same way as the abonent above: its new order number is one past
            // dev-3's current number.
            await mediator.Send(new ChangeDeviceOrderNumberCommand { Id = "dev-1", OrderNumber = store.Devices.GetById("dev-3").OrderNumber + 1 });

            // The expected 3 and 4 hold only if abn-1-2 starts at order number 2 and dev-3 at 3,
            // since each move sends that number plus one.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").OrderNumber == 3 && store.Devices.GetById("dev-1").OrderNumber == 4);
        }

        [Fact]
        public async Task J15_abonent_settings_and_intercom_connections_are_updated()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            // CreateGroupCommand returns the new group's id. The wait that follows matters because
            // UpdateAbonentCommand takes the Group object fetched from the store by that id, and
            // it is not there before.
            var groupId = await mediator.Send(new CreateGroupCommand { Name = "Цех" });
            await StandIn.Eventually(() => store.Groups.Any(g => g.Id == groupId));

            // UpdateAbonentCommand carries all these settings at once. Every flag set to true here
            // is checked, together with the group id, in the next wait.
            await mediator.Send(new UpdateAbonentCommand
            {
                Id = "abn-2-1", Group = store.Groups.GetById(groupId), Title = "Ворота", Alias = "В1", Comment = "север",
                ShowGroup = true, ShowAlias = true, IsLoggingEnabled = true,
            });
            // Group is compared by Id through ?., so an abonent that still has no group makes the
            // predicate false instead of throwing.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-2-1") is { Title: "Ворота", Alias: "В1", Comment: "север", ShowGroup: true, ShowAlias: true, IsLoggingEnabled: true } a && a.Group?.Id == groupId);
            // The intercom connection is sent as a one-item list naming icom-disp with type
            // Abonent.
            await mediator.Send(new ChangeAbonentIntercomConnectionCommand
            {
                Id = "abn-2-1", IntercomAbonents = new List<SynIntercomAbonent> { new SynIntercomAbonent("icom-disp", SynIntercomAbonentTypes.Abonent) },
            });

            // SingleOrDefault gives null while the list is empty, so the ?. keeps the predicate
            // false until the connection arrives. A list with more than one item would make
            // SingleOrDefault throw.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-2-1").SynIntercomAbonents.SingleOrDefault()?.Id == "icom-disp");
            // Shows that the intercom change kept the Title that UpdateAbonentCommand set earlier.
            Assert.Equal("Ворота", store.Abonents.GetById("abn-2-1").Title);
        }

        [Fact]
        public async Task J16_operator_listens_then_talks_with_another_abonent()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            await mediator.Send(new ChangeOperatorModeCommand { AbonentId = "abn-1-1", Mode = OperatorToAbonentMode.Listen });
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").OperatorMode == OperatorToAbonentMode.Listen);
            // abn-1-1 is already in Listen when Dialog is asked for with abn-2-1. The test expects
            // this to put abn-1-1 back to Off, so the final predicate checks both abonents.
            await mediator.Send(new ChangeOperatorModeCommand { AbonentId = "abn-2-1", Mode = OperatorToAbonentMode.Dialog });

            await StandIn.Eventually(() => store.Abonents.GetById("abn-2-1").OperatorMode == OperatorToAbonentMode.Dialog
                && store.Abonents.GetById("abn-1-1").OperatorMode == OperatorToAbonentMode.Off);
        }

        [Fact]
        public async Task J17_test_modes_are_switched_on_and_reset()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // Each of the six test-mode commands goes to a different abonent, so the expected map
            // below pairs one id with exactly one AbonentTestMode.
            await mediator.Send(new SetToneForAbonentCommand { AbonentId = "abn-1-1", Enable = true });
            await mediator.Send(new SetTone2ForAbonentCommand { AbonentId = "abn-1-2", Enable = true });
            await mediator.Send(new SetToneServerForAbonentCommand { AbonentId = "abn-2-1", Enable = true });
            await mediator.Send(new SetTone2ServerForAbonentCommand { AbonentId = "abn-2-2", Enable = true });
            await mediator.Send(new SetLoopForAbonentCommand { AbonentId = "abn-3-1", Enable = true });
            await mediator.Send(new SetLoopBackForAbonentCommand { AbonentId = "abn-3-2", Enable = true });
            var expected = new Dictionary<string, AbonentTestMode>
            {
                ["abn-1-1"] = AbonentTestMode.Tone, ["abn-1-2"] = AbonentTestMode.Tone2,
                ["abn-2-1"] = AbonentTestMode.ToneServer, ["abn-2-2"] = AbonentTestMode.Tone2Server,
                ["abn-3-1"] = AbonentTestMode.Loop, ["abn-3-2"] = AbonentTestMode.LoopBack,
            };
            await StandIn.Eventually(() => expected.All(x => store.Abonents.GetById(x.Key).TestMode == x.Value));

            // Only abn-1-1 is switched off with its own command (Enable = false). The other five
            // are cleared through ChangeAbonentTestModesCommand.
            await mediator.Send(new SetToneForAbonentCommand { AbonentId = "abn-1-1", Enable = false });
            // Skip(1) drops the first key enumerated, which is abn-1-1 here, already turned off
            // just above. RemoveModes = All clears whatever mode each remaining abonent has.
            foreach (var id in expected.Keys.Skip(1))
                await mediator.Send(new ChangeAbonentTestModesCommand { AbonentId = id, RemoveModes = AbonentTestMode.All });

            // Off is checked for all six ids, so this also covers abn-1-1 switched off by the
            // Enable = false command.
            await StandIn.Eventually(() => expected.Keys.All(id => store.Abonents.GetById(id).TestMode == AbonentTestMode.Off));
        }
    }
}
