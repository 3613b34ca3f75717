/*
 * Checks the refusals raised by the abonent and device command validators, and the value equality
 * of domain models. The async tests log in through StandIn, optionally use ToneAndLoopBack to put
 * a tone on abn-1-1 and a loopback on abn-1-2, then pass command/message pairs to AllRefused.
 * AllRefused expects a FluentValidation ValidationException carrying that exact message for each
 * pair. The synchronous tests build Device, Abonent and SynIntercomGroup objects directly and
 * compare them with Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Domain.Models;
using Xunit;

namespace NorraTo.Tests
{
    public class AbonentRulesTests
    {
        /// <summary>
        /// Sends each command in turn and requires a ValidationException whose Errors include the
        /// given message word for word; other errors may appear beside it. All cases share one
        /// mediator and run in order, so they rely on every earlier case having been refused and
        /// having changed nothing.
        /// </summary>
        private static async Task AllRefused(IMediator mediator, params (object Command, string Message)[] cases)
        {
            foreach (var (command, message) in cases)
            {
                var e = await Assert.ThrowsAsync<ValidationException>(() => mediator.Send(command));
                Assert.Contains(e.Errors, x => x.ErrorMessage == message);
            }
        }

        /// <summary>abn-1-1 with the tone on, abn-1-2 with the loopback on.</summary>
        private static async Task<IMediator> ToneAndLoopBack(IServiceProvider program)
        {
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            await mediator.Send(new SetToneForAbonentCommand { AbonentId = "abn-1-1", Enable = true });
            await mediator.Send(new SetLoopBackForAbonentCommand { AbonentId = "abn-1-2", Enable = true });
            // Waiting for HasTone and HasLoopBack makes the refusals tested afterwards meet both
            // modes already in the store.
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").HasTone && store.Abonents.GetById("abn-1-2").HasLoopBack);
            return mediator;
        }

        [Fact]
        public async Task Test_modes_are_refused_when_already_set_or_off_with_a_second_tone_or_beside_loopback()
        {
            using var standIn = new StandIn();
            var mediator = await ToneAndLoopBack(await standIn.LogIn());

            // abn-2-1 has no tone, so switching its tone off is refused. Tone2 on abn-1-1 gets the
            // same message as a second tone. Loop on abn-1-2 is refused because loopback is on.
            // Adding LoopBack together with Loop is refused because loopback must be the only
            // mode.
            await AllRefused(mediator,
                (new SetToneForAbonentCommand { AbonentId = "abn-1-1", Enable = true }, "У абонента уже включен тон"),
                (new SetToneForAbonentCommand { AbonentId = "abn-2-1", Enable = false }, "У абонента не включен тон"),
                (new SetTone2ForAbonentCommand { AbonentId = "abn-1-1", Enable = true }, "У абонента уже включен тон"),
                (new SetLoopBackForAbonentCommand { AbonentId = "abn-1-1", Enable = true }, "У абонента включен режим режим тона"),
                (new SetLoopForAbonentCommand { AbonentId = "abn-1-2", Enable = true }, "У абонента включен режим обратной петли"),
                (new ChangeAbonentTestModesCommand { AbonentId = "abn-2-1", AddModes = AbonentTestMode.LoopBack | AbonentTestMode.Loop },
                    "Режим обратной петли может быть включен только эксклюзивно"));
        }

        [Fact]
        public async Task Operator_mode_is_refused_when_unchanged_or_with_loopback_on()
        {
            using var standIn = new StandIn();
            var mediator = await ToneAndLoopBack(await standIn.LogIn());

            // abn-1-1 starts with operator mode Off, so asking for Off again is refused as
            // unchanged. abn-1-2 has loopback on, and that blocks Listen.
            await AllRefused(mediator,
                (new ChangeOperatorModeCommand { AbonentId = "abn-1-1", Mode = OperatorToAbonentMode.Off }, "С абонентом уже установлен соответствующий режим работы"),
                (new ChangeOperatorModeCommand { AbonentId = "abn-1-2", Mode = OperatorToAbonentMode.Listen }, "У абонента включен режим обратной петли"));
        }

        [Fact]
        public async Task Negative_order_numbers_are_refused()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();

            // -1 goes to both the abonent and the device order commands; each has its own message
            // refusing negative order numbers.
            await AllRefused(program.GetRequiredService<IMediator>(),
                (new ChangeAbonentOrderNumberCommand { Id = "abn-1-1", OrderNumber = -1 }, "Порядковый номер абонента не может быть отрицательным"),
                (new ChangeDeviceOrderNumberCommand { Id = "dev-1", OrderNumber = -1 }, "Порядковый номер устройства не может быть отрицательным"));
        }

        /// <summary>
        /// Builds dev-1 with only the title varying, so two of these devices can differ only in a
        /// null versus an empty title.
        /// </summary>
        private static Device NewDevice(string title) => new Device("dev-1", title, null, true, DeviceState.Connected, 1, "10.0.0.1", null);

        /// <summary>
        /// Builds abn-1-1 on the given device with the given title, plus one intercom connection of
        /// type Abonent for each id passed.
        /// </summary>
        private static Abonent NewAbonent(Device device, string title, params string[] intercomIds) =>
            new Abonent("abn-1-1", device, null, title, null, AbonentMode.Dialog, 1, 1, null, false, false, true,
                intercomAbonents: intercomIds.Select(x => new SynIntercomAbonent(x, SynIntercomAbonentTypes.Abonent)));

        [Fact]
        public void Equal_devices_abonents_and_intercom_groups_hash_alike()
        {
            var device = NewDevice(null);
            device.AddAbonent(NewAbonent(device, null));
            var members = new List<SynIntercomGroupAbonent> { new("abn-1-1", SynIntercomAbonentTypes.Abonent), new("abn-1-2", SynIntercomAbonentTypes.Abonent) };
            // Every pair is expected to be equal with equal hash codes. The pairs are: a device
            // holding an abonent and its Clone; a null title and an empty one; abonents on devices
            // with different titles, with null versus empty titles and intercom ids in reverse
            // order; and intercom groups whose member lists are fresh copies in reverse order.
            // Equality therefore treats null and empty titles alike, ignores the order of these
            // lists, and ignores the owning device's title.
            var pairs = new (object, object)[]
            {
                (device, device.Clone()),
                (NewDevice(null), NewDevice("")),
                (NewAbonent(NewDevice("Пульт"), null, "a", "b"), NewAbonent(NewDevice("Пульт 2"), "", "b", "a")),
                (new SynIntercomGroup("grp-1", "Группа", null, members),
                    new SynIntercomGroup("grp-1", "Группа", null, members.Select(x => new SynIntercomGroupAbonent(x.AbonentId, x.Type)).Reverse().ToList())),
            };
            foreach (var (a, b) in pairs)
            {
                Assert.Equal(a, b);
                // Hash codes must match as well, because equal objects with different hashes would
                // be missed by dictionary and set lookups.
                Assert.Equal(a.GetHashCode(), b.GetHashCode());
            }
        }

        [Fact]
        public void Clone_keeps_the_operator_mode()
        {
            var abonent = NewAbonent(NewDevice(null), null);
            // Listen is set after construction, so the check covers Clone copying the operator
            // mode and not only the constructor arguments.
            abonent.SetOperatorMode(OperatorToAbonentMode.Listen);
            Assert.Equal(abonent, abonent.Clone());
        }
    }
}
