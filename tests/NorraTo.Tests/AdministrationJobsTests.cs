/*
 * Covers administration jobs J23–J27 (users, groups, devices, intercom groups and boards) and the
 * validators that guard them. The job tests send commands through IMediator and, at most steps,
 * wait with StandIn.Eventually for DomainStore to show the change before going on. Later commands
 * therefore act on ids and objects already in the store. Refusals come in two forms: AssertRefused
 * expects a ValidationException with a given message, and refusals from the server arrive as
 * BusinessLogicException wrapping the server's error. NewBoard builds one CreateBoardCommand
 * layout that both the board job and the board validator checks use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Abonents.Commands;
using NorraTo.Application.UseCases.Boards.Commands;
using NorraTo.Application.UseCases.Devices.Commands;
using NorraTo.Application.UseCases.Groups.Commands;
using NorraTo.Application.UseCases.SynIntercom.Commands;
using NorraTo.Application.UseCases.Users.Commands;
using NorraTo.Domain.Models;
using Xunit;

namespace NorraTo.Tests
{
    /// <summary>
    /// Administration jobs (J23-J27). Every test that sets or reads the board configured for this
    /// workstation (LocalPersistentSettings, one config file per test host) stays in this class.
    /// </summary>
    public class AdministrationJobsTests
    {
        /// <summary>
        /// Single-case form: passes when Send throws a ValidationException and any one of its
        /// errors has exactly the given message.
        /// </summary>
        private static async Task AssertRefused(IMediator mediator, object command, string message)
        {
            var e = await Assert.ThrowsAsync<ValidationException>(() => mediator.Send(command));
            Assert.Contains(e.Errors, x => x.ErrorMessage == message);
        }

        /// <summary>
        /// Builds a 1×2 switch board with two empty placeholders and a control board of controlRows
        /// rows by 2 columns holding 2 elements. abn-1-1 is its only VU abonent, and both boards
        /// are enabled. With the defaults (Simple, one row) the geometry rule passes. Extended with
        /// two rows is the combination the validator test uses to break it.
        /// </summary>
        private static CreateBoardCommand NewBoard(string title, ControlBoardMode mode = ControlBoardMode.Simple, int controlRows = 1) => new CreateBoardCommand
        {
            Title = title,
            SwitchBoardRowsCount = 1,
            SwitchBoardColumnsCount = 2,
            SwitchBoardAbonentPlaceHolders = new List<AbonentPlaceHolder> { new AbonentPlaceHolder(), new AbonentPlaceHolder() },
            ControlBoardRowsCount = controlRows,
            ControlBoardColumnsCount = 2,
            ControlBoardTotalElementsCount = 2,
            ControlBoardVuAbonents = new List<string> { "abn-1-1" },
            ControlBoardTitle = "Контроль",
            ControlBoardMode = mode,
            EnableControlBoard = true,
            EnableSwitchBoard = true,
            CanControlBoardEdit = true,
        };

        [Fact]
        public async Task J23_users_are_created_changed_given_a_new_password_and_deleted()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // CreateUserCommand returns the new user's id, and every later command and wait in
            // this test uses that id.
            var id = await mediator.Send(new CreateUserCommand { Login = "ivanov", Password = "1", Role = UserRole.Operator });
            await StandIn.Eventually(() => store.Users.Any(u => u.Id == id && u.Login == "ivanov" && u.Role == UserRole.Operator));
            // Login and role change in one command; the next wait checks that both changed.
            await mediator.Send(new ChangeUserCommand { Id = id, Login = "petrov", Role = UserRole.Admin });
            await StandIn.Eventually(() => store.Users.Any(u => u.Id == id && u.Login == "petrov" && u.Role == UserRole.Admin));
            await mediator.Send(new ChangeUserPasswordCommand { Id = id, Password = "2" });
            // Login is checked again alongside the new password, to show the password change did
            // not undo the earlier rename.
            await StandIn.Eventually(() => store.Users.Any(u => u.Id == id && u.Password == "2" && u.Login == "petrov"));
            await mediator.Send(new DeleteUserCommand { Id = id });
            // All is true for a list with no matching id, so the wait ends once the deleted user
            // is gone.
            await StandIn.Eventually(() => store.Users.All(u => u.Id != id));
        }

        [Fact]
        public async Task J24_groups_are_created_updated_and_deleted_once_no_abonent_has_them()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // Create and update use different names and colors (0xFF0000, then 0x00FF00), so each
            // wait can tell which step has reached the store.
            var id = await mediator.Send(new CreateGroupCommand { Name = "Диспетчерская", Color = 0xFF0000 });
            await StandIn.Eventually(() => store.Groups.Any(g => g.Id == id && g.Name == "Диспетчерская" && g.Color == 0xFF0000));
            await mediator.Send(new UpdateGroupCommand { Id = id, Name = "Пост", Color = 0x00FF00 });
            await StandIn.Eventually(() => store.Groups.Any(g => g.Id == id && g.Name == "Пост" && g.Color == 0x00FF00));
            // Giving the group to abn-1-1 makes it in use, which sets up the refusal below. Group
            // is the object read back from the store by id.
            await mediator.Send(new UpdateAbonentCommand { Id = "abn-1-1", Group = store.Groups.GetById(id), Title = "Абонент 1-1" });
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Group?.Id == id);

            // The server refuses to delete a group in use; the client keeps working and gets the reason
            var e = await Assert.ThrowsAsync<BusinessLogicException>(() => mediator.Send(new DeleteGroupCommand { Id = id }));
            // Message is the client's own summary of the failed job; InnerException carries the
            // server's reason naming the group and its abonents.
            Assert.Equal("Ошибка удаления группы", e.Message);
            Assert.Equal("Запрос отклонён: Невозможно удалить группу Пост, т.к. существуют абоненты, которым она назначена", e.InnerException.Message);
            // Sending Group = null takes the group away from abn-1-1, so the same delete succeeds
            // afterwards.
            await mediator.Send(new UpdateAbonentCommand { Id = "abn-1-1", Group = null, Title = "Абонент 1-1" });
            await StandIn.Eventually(() => store.Abonents.GetById("abn-1-1").Group == null);
            // The refused delete left the store in the Worked state.
            Assert.Equal(StoreState.StateEnum.Worked, store.State.GetState());
            await mediator.Send(new DeleteGroupCommand { Id = id });
            // Count == 0 holds only if this StandIn starts with no groups other than the one
            // created here.
            await StandIn.Eventually(() => store.Groups.Count == 0);
        }

        [Fact]
        public async Task J25_a_device_is_enabled_updated_reset_upgraded_disabled_and_deleted()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            // SingleOrDefault over GetFullList gives null once dev-4 has been deleted, where a
            // lookup that requires the device would fail. The final wait relies on that.
            Device Dev4() => store.Devices.GetFullList().SingleOrDefault(d => d.Id == "dev-4");

            // dev-4 starts disabled (the validator test below has it refused as unavailable), so
            // it is enabled first.
            await mediator.Send(new ChangeDeviceAvailabilityCommand { Id = "dev-4", Enabled = true });
            await StandIn.Eventually(() => Dev4().Enabled);
            await mediator.Send(new UpdateDeviceCommand { Id = "dev-4", Title = "Пульт резерва", Comment = "в шкафу" });
            await StandIn.Eventually(() => Dev4().Title == "Пульт резерва" && Dev4().Comment == "в шкафу");
            // Reset and the firmware update have no effect in the store that this test waits for.
            // They only have to go through without throwing while dev-4 is enabled.
            await mediator.Send(new ResetDeviceCommand { Id = "dev-4" });
            await mediator.Send(new UpdateDeviceVersionCommand { filePath = "firmware-1.1.bin", devices = new List<string> { "dev-4" } });
            // Disabling comes before deleting, because the validator test shows that deleting an
            // enabled device is refused.
            await mediator.Send(new ChangeDeviceAvailabilityCommand { Id = "dev-4", Enabled = false });
            await StandIn.Eventually(() => !Dev4().Enabled);
            await mediator.Send(new DeleteDeviceCommand { Id = "dev-4" });
            await StandIn.Eventually(() => Dev4() == null);
        }

        [Fact]
        public async Task J26_intercom_groups_are_created_updated_and_deleted()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();
            SynIntercomGroupAbonent Member(string id) => new SynIntercomGroupAbonent(id, SynIntercomAbonentTypes.Abonent);

            // The member count, 1 before the update and 2 after it, is part of what lets each wait
            // tell the stored group's two versions apart.
            var id = await mediator.Send(new CreateIntercomGroupCommand { Name = "Смена", Description = "дневная смена", Abonents = new List<SynIntercomGroupAbonent> { Member("abn-1-1") } });
            await StandIn.Eventually(() => store.SynIntercomGroups.Any(g => g.Id == id && g.Name == "Смена" && g.Description == "дневная смена" && g.Abonents.Count == 1));
            await mediator.Send(new UpdateIntercomGroupCommand { Id = id, Name = "Смена 2", Description = "ночная", Abonents = new List<SynIntercomGroupAbonent> { Member("abn-1-1"), Member("abn-2-1") } });
            await StandIn.Eventually(() => store.SynIntercomGroups.Any(g => g.Id == id && g.Name == "Смена 2" && g.Description == "ночная" && g.Abonents.Count == 2));
            await mediator.Send(new DeleteIntercomGroupCommand { Id = id });
            await StandIn.Eventually(() => store.SynIntercomGroups.Count == 0);
        }

        [Fact]
        public async Task J27_boards_are_created_updated_set_for_use_and_deleted_unless_set_for_use()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // Sending the board command returns the new board's id.
            var id = await mediator.Send(NewBoard("Резерв"));
            await StandIn.Eventually(() => store.Boards.Any(b => b.Id == id && b.Title == "Резерв"));
            // board supplies only the title and its two placeholders. The update sets the rest: a
            // 2×1 switch board, and a 1×3 control board in Extended mode with abn-2-1 as its VU
            // abonent. One control row keeps Extended mode within the rule the validator test
            // checks.
            var board = NewBoard("Резерв 2");
            await mediator.Send(new UpdateBoardCommand
            {
                Id = id, Title = board.Title, SwitchBoardRowsCount = 2, SwitchBoardColumnsCount = 1,
                SwitchBoardAbonentPlaceHolders = board.SwitchBoardAbonentPlaceHolders, ControlBoardRowsCount = 1,
                ControlBoardColumnsCount = 3, ControlBoardTotalElementsCount = 3, ControlBoardVuAbonents = new List<string> { "abn-2-1" },
                EnableControlBoard = true, EnableSwitchBoard = true, ControlBoardTitle = "Контроль", ControlBoardMode = ControlBoardMode.Extended,
            });
            // VuAbonents is compared with SequenceEqual, so both content and order have to match
            // the single id sent.
            await StandIn.Eventually(() => store.Boards.Any(b => b.Id == id && b.Title == "Резерв 2" && b.SwitchBoard.RowsCount == 2
                && b.ControlBoard.Mode == ControlBoardMode.Extended && b.ControlBoard.VuAbonents.SequenceEqual(new[] { "abn-2-1" })));

            // No Eventually follows: Current and the persisted board id are asserted as soon as
            // Send returns.
            await mediator.Send(new SetBoardForUseCommand { BoardId = id });
            Assert.Equal(id, store.Boards.Current.Id);
            // The id is also written to ILocalPersistentSettings, and GetConfiguredOperatorBoardId
            // reads it back here.
            Assert.Equal(id, program.GetRequiredService<ILocalPersistentSettings>().GetConfiguredOperatorBoardId());
            // A board set for use on this workstation cannot be deleted.
            await AssertRefused(mediator, new DeleteBoardCommand { Id = id }, "Конфигурация поля установлена оператору для использования на текущем рабочем месте");

            // layout-1 is not set for use, so deleting it goes through. The wait then expects the
            // new board to be the only one left.
            await mediator.Send(new DeleteBoardCommand { Id = "layout-1" });
            await StandIn.Eventually(() => store.Boards.Select(b => b.Id).SequenceEqual(new[] { id }));
        }

        [Fact]
        public async Task User_validators_refuse_duplicate_logins_missing_fields_and_changes_to_ones_own_account()
        {
            using var standIn = new StandIn();
            var mediator = (await standIn.LogIn()).GetRequiredService<IMediator>();

            // oper is an existing login. In the fourth case, renaming user-oper to admin clashes
            // with the other existing account.
            await AssertRefused(mediator, new CreateUserCommand { Login = "oper", Password = "1", Role = UserRole.Operator }, "Пользователь с таким логином уже существует");
            // Role is left unset here, and that is refused as no role chosen.
            await AssertRefused(mediator, new CreateUserCommand { Login = "new", Password = "1" }, "Не выбрана роль пользователя");
            await AssertRefused(mediator, new CreateUserCommand { Login = "new", Password = "", Role = UserRole.Operator }, "Не указан пароль пользователя");
            await AssertRefused(mediator, new ChangeUserCommand { Id = "user-oper", Login = "admin", Role = UserRole.Operator }, "Пользователь с таким логином уже существует");
            // The messages show user-admin is the logged-in account: lowering its role to Operator
            // is refused, and so is deleting it.
            await AssertRefused(mediator, new ChangeUserCommand { Id = "user-admin", Login = "admin", Role = UserRole.Operator }, "Нельзя понизить роль текущего пользователя");
            // oper is user-oper's current password, so setting it again is refused as unchanged.
            await AssertRefused(mediator, new ChangeUserPasswordCommand { Id = "user-oper", Password = "oper" }, "Пароль пользователя не изменился");
            await AssertRefused(mediator, new DeleteUserCommand { Id = "user-admin" }, "Невозможно удалить свою собственную учетную запись");
        }

        [Fact]
        public async Task Device_validators_refuse_devices_not_in_the_state_the_command_needs()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            var store = program.GetRequiredService<DomainStore>();

            // dev-4 starts disabled, so updating or resetting it is refused as unavailable. dev-9
            // does not exist at all.
            await AssertRefused(mediator, new UpdateDeviceCommand { Id = "dev-4", Title = "x" }, "Устройство не доступно для работы");
            await AssertRefused(mediator, new ResetDeviceCommand { Id = "dev-4" }, "Устройство не доступно для работы");
            await AssertRefused(mediator, new ResetDeviceCommand { Id = "dev-9" }, "Устройство с заданным идентификатором не найдено");
            // An empty filePath is refused as a missing firmware version.
            await AssertRefused(mediator, new UpdateDeviceVersionCommand { filePath = "", devices = new List<string> { "dev-1" } }, "Не указана версия для обновления");
            // Deleting needs two conditions: dev-1 is refused first for being enabled, then, once
            // disabled, for still being connected.
            await AssertRefused(mediator, new DeleteDeviceCommand { Id = "dev-1" }, "Устройство не деактивировано");
            await mediator.Send(new ChangeDeviceAvailabilityCommand { Id = "dev-1", Enabled = false });
            await StandIn.Eventually(() => !store.Devices.GetById("dev-1", false).Enabled);
            await AssertRefused(mediator, new DeleteDeviceCommand { Id = "dev-1" }, "Устройство подключено");
        }

        [Fact]
        public async Task Group_and_board_validators_refuse_unknown_ids_empty_names_and_bad_geometry()
        {
            using var standIn = new StandIn();
            var mediator = (await standIn.LogIn()).GetRequiredService<IMediator>();

            await AssertRefused(mediator, new CreateGroupCommand { Name = "" }, "Не указано название группы");
            await AssertRefused(mediator, new UpdateGroupCommand { Id = "grp-9", Name = "x" }, "Группа с заданным идентификатором не найдена");
            await AssertRefused(mediator, new CreateIntercomGroupCommand { Name = "", Abonents = new List<SynIntercomGroupAbonent>() }, "Не указано название интерком группы");
            await AssertRefused(mediator, new DeleteIntercomGroupCommand { Id = "grp-9" }, "Интерком группа с заданным идентификатором не найдена");
            // The title Simple already belongs to a board in the starting data, so creating
            // another board with it is refused.
            await AssertRefused(mediator, NewBoard("Simple"), "Уже существует конфигурация поля с таким названием");
            // With the switch board enabled, Extended control mode allows a single row; NewBoard
            // with two rows breaks that rule.
            await AssertRefused(mediator, NewBoard("Новое", ControlBoardMode.Extended, 2), "Если коммутационное поле доступно, то в расширенном режиме контрольного поля не может " +
                "быть более одного ряда. Измените параметры контрольного поля или отключите коммутационное поле");
            await AssertRefused(mediator, new SetBoardForUseCommand { BoardId = "layout-9" }, "Конфигурация поля с заданным идентификатором не найдена");
        }

        [Fact]
        public async Task Server_refusal_of_a_login_the_store_does_not_know_yet_comes_as_BusinessLogicException()
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var mediator = program.GetRequiredService<IMediator>();
            // With SynapseServiceNotifyChecker stopped, the test expects the store not to learn of
            // the first user. The duplicate login then passes the client validator, and the server
            // refuses it instead.
            program.GetRequiredService<SynapseServiceNotifyChecker>().Stop();

            await mediator.Send(new CreateUserCommand { Login = "ivanov", Password = "1", Role = UserRole.Operator });
            var e = await Assert.ThrowsAsync<BusinessLogicException>(() => mediator.Send(new CreateUserCommand { Login = "ivanov", Password = "2", Role = UserRole.Operator }));

            Assert.Equal("Ошибка создания пользователя", e.Message);
            // The server's refusal is a SynapseCallErrorException with HTTP status 422
            // (Unprocessable Entity), wrapped in the client's BusinessLogicException.
            Assert.Equal(422, Assert.IsType<SynapseCallErrorException>(e.InnerException).HttpStatusCode);
        }

        [Fact]
        public void Update_board_commands_compare_when_a_list_is_not_set_on_either_side()
        {
            // Vu sets only ControlBoardVuAbonents and Slots sets only
            // SwitchBoardAbonentPlaceHolders, so comparing them pits a set list against an unset
            // one on each side.
            UpdateBoardCommand Vu() => new UpdateBoardCommand { Id = "layout-1", ControlBoardVuAbonents = new List<string> { "abn-1-1" } };
            UpdateBoardCommand Slots() => new UpdateBoardCommand { Id = "layout-1", SwitchBoardAbonentPlaceHolders = new List<AbonentPlaceHolder> { new AbonentPlaceHolder() } };

            // Two fresh commands holding separate but equal lists compare equal, so Equals
            // compares list contents, not references.
            Assert.True(Vu().Equals(Vu()));
            Assert.True(Slots().Equals(Slots()));
            // A list set on one side and unset on the other makes the commands unequal, and
            // comparing them does not throw.
            Assert.False(Vu().Equals(Slots()));
        }
    }
}
