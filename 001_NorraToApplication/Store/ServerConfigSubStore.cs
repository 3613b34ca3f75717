/*
 * Holds the server configuration, starting from a default instance; Update replaces it wholesale
 * without raising any event.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Application.Store
{
    public class ServerConfigSubStore
    {
        public ServerConfig Config { get; private set; } = new ServerConfig();

        internal void Update(ServerConfig serverConfig)
        {
            this.Config = serverConfig;
        }
    }
}
