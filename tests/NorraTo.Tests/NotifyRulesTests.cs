/*
 * Checks how the client reacts to a bad notification and how accumulated events are raised. The
 * first test logs the program in, then acts as another workstation over plain HTTP. That
 * workstation saves a layout naming an abonent the server doesn't have, and the test watches what
 * the resulting notification does to the program's store. The second test uses
 * EventHandlerWithAccumulation on its own, with no program composed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.SystemCommands.Commands;
using NorraTo.Domain.Models;
using Xunit;

namespace NorraTo.Tests
{
    public class NotifyRulesTests
    {
        /// <summary>
        /// Another workstation saves a board naming an abonent the server doesn't have; the server queues it.
        /// The client must halt (FatalError, commands refused) and keep its boards as they were.
        /// </summary>
        [Theory]
        [InlineData("POST")] // LayoutCreateNotify
        [InlineData("PUT")]  // LayoutChangeNotify
        public async Task Board_notify_naming_an_unknown_abonent_halts_the_client_and_leaves_the_store(string method)
        {
            using var standIn = new StandIn();
            var program = await standIn.LogIn();
            var store = program.GetRequiredService<DomainStore>();

            // A second session, separate from the program's own. Its session id comes back as a
            // JSON string; parsing it and calling ToString drops the quotes before the id goes
            // into the Synapse-SessionId header.
            using var http = new HttpClient { BaseAddress = new Uri(standIn.Url) };
            var login = await http.PostAsync("api/login", Json(new JsonObject { ["Login"] = "admin", ["Password"] = "admin", ["WorkstationId"] = "other" }));
            http.DefaultRequestHeaders.Add("Synapse-SessionId", JsonNode.Parse(await login.Content.ReadAsStringAsync()).ToString());
            // The existing layout-1 is fetched and edited, so the saved body keeps its shape; only
            // the title and the first abonent id change.
            var layout = JsonNode.Parse(await http.GetStringAsync("api/layout/layout-1"));
            layout["Info"]["Title"] = "Чужое поле";
            layout["AbonentIds"][0] = "abn-unknown";
            (await http.SendAsync(new HttpRequestMessage(new HttpMethod(method), "api/layout") { Content = Json(layout) })).EnsureSuccessStatusCode();

            // The store must reach FatalError and keep its one board, Simple, and a later command
            // must be refused with BusinessLogicException.
            await StandIn.Eventually(() => store.State.GetState() == StoreState.StateEnum.FatalError);
            Assert.Equal(new[] { "Simple" }, store.Boards.Select(b => b.Title));
            await Assert.ThrowsAsync<BusinessLogicException>(() => program.GetRequiredService<IMediator>().Send(new ShutdownProxyCommand()));
        }

        [Fact]
        public void Accumulated_value_type_event_comes_out_once_with_its_value()
        {
            var raised = new List<int>();
            // The same value is raised twice while accumulating, yet only one event, carrying 5,
            // comes out after the using block ends.
            var handler = new EventHandlerWithAccumulation<object, int>(null);
            handler.Event += (s, e) => raised.Add(e);
            using (handler.StartAccamulate())
            {
                handler.Raise(5);
                handler.Raise(5);
            }
            Assert.Equal(new[] { 5 }, raised);
        }

        private static StringContent Json(JsonNode body) => new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
    }
}
