/*
 * Sends one UDP datagram of signal levels to the program's signal monitor and checks that the
 * levels reach an abonent's Signal event. The real UDP listener is used, on a port found free just
 * before. A normal login fills the store, so the device and port in the datagram map to abonent
 * abn-1-2.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Application.Services.AbonentSignalMonitoring;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Authorization.Commands;
using Xunit;

namespace NorraTo.Tests
{
    public class SignalLevelJobsTests
    {
        [Fact]
        public async Task J19_udp_levels_of_a_device_port_become_its_abonent_signal()
        {
            using var standIn = new StandIn();
            int port;
            // Binding to port 0 lets the OS pick a free UDP port; the probe releases it before the
            // program binds it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var program = standIn.Compose(new SignalMonitoringSettings { IpAddr = "127.0.0.1", Port = port }, useUdpListenerStub: false);
            await program.GetRequiredService<IMediator>().Send(new UserLoginCommand { Login = "admin", Password = "admin", WorkstationId = "test" });
            var signal = program.GetRequiredService<DomainStore>().Abonents.GetById("abn-1-2").Signal;
            var levels = new ConcurrentQueue<(double? In, double? Out)>();
            signal.Event.Event += (s, e) => levels.Enqueue((s.In, s.Out));

            // dev-1, port 1 (abn-1-2): In -12.5 dB, Out -20.0 dB, then the end-of-device mark
            var id = Encoding.ASCII.GetBytes("dev-1");
            // Layout: one length byte, the ASCII device id, the port byte, then In and Out as
            // shorts in tenths of a dB in machine byte order, then 0xFF. For example -125 gives
            // -12.5 dB and -200 gives -20.0 dB.
            var datagram = new[] { (byte)id.Length }.Concat(id).Append((byte)1)
                .Concat(BitConverter.GetBytes((short)-125)).Concat(BitConverter.GetBytes((short)-200)).Append((byte)0xFF).ToArray();
            using var udp = new UdpClient();
            await udp.SendAsync(datagram, datagram.Length, "127.0.0.1", port);

            await StandIn.Eventually(() => !levels.IsEmpty);
            // Only the first event is checked; later ones may follow it.
            levels.TryPeek(out var first);
            Assert.Equal(-12.5, first.In);
            Assert.Equal(-20.0, first.Out);
        }
    }
}
