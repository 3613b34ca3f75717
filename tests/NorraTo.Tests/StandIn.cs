/*
 * Runs the Synapse server as a child dotnet process for each test and composes the program against
 * it. The constructor finds the solution root and starts the server on two free loopback URLs with
 * its own log folder. It then blocks until the first URL answers. Compose and LogIn build a scoped
 * provider wired to those URLs, and Eventually polls for what a notification changes. Dispose
 * kills the process tree before it deletes the log folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Authorization.Commands;
using NorraTo.Infrastructure;
using NorraTo.Infrastructure.SynapseServiceClient;
using Xunit;

namespace NorraTo.Tests
{
    /// <summary>
    /// Starts the Synapse stand-in (stubs/SynapseServer) on two free loopback ports (servers A and B)
    /// and composes the program's services against it, as App does. Its log folders lie in a temp folder, removed on Dispose.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;

        public string Url { get; }
        public string ServerBUrl { get; }
        private readonly string _logRoot = Directory.CreateTempSubdirectory("norrato-stand-in-").FullName;

        public StandIn()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            ServerBUrl = $"http://127.0.0.1:{FreePort()}/";
            var root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the folder holding NorraTo.sln, then finds
            // the server's build output from there.
            while (!File.Exists(Path.Combine(root, "NorraTo.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(root, "stubs", "SynapseServer", "bin", "Debug", "net10.0", "SynapseServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls \"{Url.TrimEnd('/')};{ServerBUrl.TrimEnd('/')}\" --LogRoot \"{_logRoot}\"")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Empty handlers with BeginOutputReadLine and BeginErrorReadLine keep the redirected
            // pipes being read for the whole life of the process.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            using var http = new HttpClient();
            // Any HTTP response means the server is up. After 150 failures 100 ms apart, about 15
            // seconds, the exception filter no longer matches and the error escapes the
            // constructor.
            for (var i = 0; ; i++)
            {
                try
                {
                    http.GetAsync(Url).GetAwaiter().GetResult();
                    break;
                }
                catch (HttpRequestException) when (i < 150)
                {
                    Thread.Sleep(100);
                }
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS choose; stopping the listener frees the port for the caller to
            // use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The program's services, composed as App composes them, in one scope.</summary>
        public IServiceProvider Compose(SignalMonitoringSettings monitoring = null, bool useUdpListenerStub = true)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddNorraToApplication(monitoring ?? new SignalMonitoringSettings());
            services.AddNorraToInfrastructure(new SynapseClientSettings
            {
                Url = Url,
                UseUdpListenerStub = useUdpListenerStub,
                RedundancyServerAUrl = Url,
                RedundancyServerBUrl = ServerBUrl,
            });
            // Scope validation is on, and everything comes from one scope, so scoped services are
            // shared by everything resolved from the returned provider.
            var program = services.BuildServiceProvider(true).CreateScope().ServiceProvider;
            // Called on the built provider, after the whole composition is complete.
            program.ConfigureNorraToInfrastructure();
            return program;
        }

        /// <summary>Composes the program and logs in.</summary>
        public async Task<IServiceProvider> LogIn(string login = "admin", string password = "admin")
        {
            var program = Compose();
            await program.GetRequiredService<IMediator>().Send(new UserLoginCommand { Login = login, Password = password, WorkstationId = "test" });
            return program;
        }

        /// <summary>Waits until the store shows what a notification brought.</summary>
        public static async Task Eventually(Func<bool> condition)
        {
            // Up to 100 checks 50 ms apart, about 5 seconds. The final Assert checks the condition
            // once more, so a timeout fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree; waiting for exit first lets the server let
            // go of its log files before the folder is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
            Directory.Delete(_logRoot, true);
        }
    }
}
