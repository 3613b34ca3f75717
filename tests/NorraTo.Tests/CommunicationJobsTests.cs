/*
 * Drives the connection commands through the program's mediator against a logged-in StandIn server
 * and checks the outcome in the DomainStore. A command only sends a request, and the store changes
 * when the server's notification arrives, so each test polls with StandIn.Eventually before it
 * asserts. Connect wraps the two-abonent setup and returns the new communication id. Refused sends
 * a command that must fail validation and looks for one error message. Each test starts its own
 * StandIn, so no connection carries over from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Communications.Commands;
using NorraTo.Domain.Models;
using Xunit;

namespace NorraTo.Tests
{
    public class CommunicationJobsTests
    {
        /// <summary>
        /// Waits only on abonent id1: once its Communication carries the returned id, the
        /// notification has been applied. Returns the id the server assigned.
        /// </summary>
        private static async Task<string> Connect(IMediator mediator, DomainStore store, string id1, string id2)
        {
            var id = await mediator.Send(new Connect2AbonentsCommand { IdAbonent1 = id1, IdAbonent2 = id2 });
            // Communication is null until the notification lands; the ?. keeps the poll returning
            // false instead of throwing.
            await StandIn.Eventually(() => store.Abonents.GetById(id1).Communication?.Id == id);
            return id;
        }

        /// <summary>
        /// Passes when sending throws a FluentValidation ValidationException and any one of its
        /// errors has exactly this message, so other errors in the same exception don't fail the
        /// check.
        /// </summary>
        private static async Task Refused(IMediator mediator, IBaseRequest command, string message)
        {
            var e = await Assert.ThrowsAsync<ValidationException>(() => mediator.Send(command));
            Assert.Contains(e.Errors, x => x.ErrorMessage == message);
        }

        [Fact]
        public async Task J4_connect_two_abonents()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();

            var id = await Connect(program.GetRequiredService<IMediator>(), store, "abn-1-1", "abn-2-1");

            // Reads the second abonent, because both sides of a two-abonent connection point at
            // the same communication.
            var communication = store.Abonents.GetById("abn-2-1").Communication;
            Assert.Equal(id, communication.Id);
            Assert.Equal(CommunicationType.Connection, communication.CommunicationType);
            Assert.False(communication.IsBlocked);
        }

        [Fact]
        public async Task J5_J6_connect_as_conference_and_as_group_with_a_main_abonent()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // Conference and group are sent back to back on disjoint abonents, and one poll then
            // waits for both, so the test does not depend on which notification arrives first.
            var conference = await mediator.Send(new ConnectAsConferenceCommand { AbonentIds = new List<string> { "abn-1-1", "abn-2-1", "abn-3-1" } });
            var group = await mediator.Send(new ConnectAsGroupWithMainAbonentCommand { AbonentIds = new List<string> { "abn-1-2", "abn-2-2", "abn-3-2" }, MainAbonentId = "abn-2-2" });

            await StandIn.Eventually(() => store.Abonents.GetById("abn-3-1").Communication?.Id == conference
                && store.Abonents.GetById("abn-3-2").Communication?.Id == group);
            var c = store.Abonents.GetById("abn-1-1").Communication;
            Assert.Equal(CommunicationType.Conference, c.CommunicationType);
            Assert.Equal(3, c.Abonents.Count);
            var g = store.Abonents.GetById("abn-1-2").Communication;
            Assert.Equal(CommunicationType.Group, g.CommunicationType);
            // MasterAbonent of a group is the abonent given as MainAbonentId in the command.
            Assert.Equal("abn-2-2", g.MasterAbonent.Id);
        }

        [Fact]
        public async Task J7_disconnect()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            var id = await Connect(mediator, store, "abn-1-1", "abn-2-1");

            await mediator.Send(new DisconnectCommand { CommunicationId = id });

            // Both abonents are polled, because each of them must lose its connection once the
            // disconnect notification is applied.
            await StandIn.Eventually(() => !store.Abonents.GetById("abn-1-1").HasConnection && !store.Abonents.GetById("abn-2-1").HasConnection);
        }

        [Fact]
        public async Task J8_lock_and_unlock_a_connection()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            var id = await Connect(mediator, store, "abn-1-1", "abn-2-1");

            await mediator.Send(new LockConnectionCommand { CommunicationId = id });
            // Waiting for IsBlocked matters: an unlock sent to a connection that is not blocked is
            // refused, as the last test shows.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-2-1").Communication.IsBlocked);

            await mediator.Send(new UnlockConnectionCommand { CommunicationId = id });
            await StandIn.Eventually(() => !store.Abonents.GetById("abn-2-1").Communication.IsBlocked);
        }

        [Fact]
        public async Task New_connections_are_refused_for_the_same_unknown_or_busy_abonents()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            // From here on abn-1-1 and abn-2-1 are the busy abonents, abn-1-2, abn-2-2 and abn-3-2
            // are free, and abn-9 is unknown to the server.
            await Connect(mediator, program.GetRequiredService<DomainStore>(), "abn-1-1", "abn-2-1");

            // Same id twice, then an unknown id; the next two cases put a busy abonent first and
            // then second, and each gets its own message.
            await Refused(mediator, new Connect2AbonentsCommand { IdAbonent1 = "abn-1-2", IdAbonent2 = "abn-1-2" }, "Невозможно соединить абонента с самим собой");
            await Refused(mediator, new Connect2AbonentsCommand { IdAbonent1 = "abn-1-2", IdAbonent2 = "abn-9" }, "Абонент с заданным идентификатором не найден");
            await Refused(mediator, new Connect2AbonentsCommand { IdAbonent1 = "abn-1-1", IdAbonent2 = "abn-1-2" }, "Первый абонент уже имеет соединение");
            await Refused(mediator, new Connect2AbonentsCommand { IdAbonent1 = "abn-1-2", IdAbonent2 = "abn-2-1" }, "Второй абонент уже имеет соединение");
            // Two abonents are too few for a conference; the three-item list with abn-1-2 repeated
            // is refused for the repeat, and the list containing busy abn-1-1 for the busy
            // abonent.
            await Refused(mediator, new ConnectAsConferenceCommand { AbonentIds = new List<string> { "abn-1-2", "abn-2-2" } }, "Недостаточное количество абонентов для соединения вида 'Группа - конференция'");
            await Refused(mediator, new ConnectAsConferenceCommand { AbonentIds = new List<string> { "abn-1-2", "abn-2-2", "abn-1-2" } }, "Один из абонентов выбран несколько раз");
            await Refused(mediator, new ConnectAsConferenceCommand { AbonentIds = new List<string> { "abn-1-2", "abn-2-2", "abn-1-1" } }, "Один из абонентов уже имеет соединение");
            // A group whose main abonent abn-3-1 is not in AbonentIds gets the same message as the
            // repeated list above.
            await Refused(mediator, new ConnectAsGroupWithMainAbonentCommand { AbonentIds = new List<string> { "abn-1-2", "abn-2-2", "abn-3-2" }, MainAbonentId = "abn-3-1" }, "Один из абонентов выбран несколько раз");
        }

        [Fact]
        public async Task Disconnect_lock_and_unlock_are_refused_by_the_connection_state()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            var id = await Connect(mediator, store, "abn-1-1", "abn-2-1");

            // Unlocking a connection that was never locked is refused; a fresh Guid gives an id
            // the server doesn't know.
            await Refused(mediator, new UnlockConnectionCommand { CommunicationId = id }, "Соединение с заданным идентификатором не заблокировано");
            await Refused(mediator, new DisconnectCommand { CommunicationId = Guid.NewGuid().ToString() }, "Соединение с заданным идентификатором не найдено");
            await mediator.Send(new LockConnectionCommand { CommunicationId = id });
            // The refusals below depend on the connection being blocked, so the test waits for the
            // lock notification first.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Communication.IsBlocked);
            await Refused(mediator, new LockConnectionCommand { CommunicationId = id }, "Соединение с заданным идентификатором уже заблокировано");
            // A blocked connection also refuses a disconnect.
            await Refused(mediator, new DisconnectCommand { CommunicationId = id }, "Соединение заблокировано");
        }
    }
}
