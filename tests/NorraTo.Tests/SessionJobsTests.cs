using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Store;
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

            Assert.Equal(StoreState.StateEnum.Worked, store.State.GetState());
            Assert.Equal("admin", store.Users.Current.Login);
            Assert.Equal(3, store.Devices.Count());
        }
    }
}
