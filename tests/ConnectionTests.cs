using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Eldenix.connection.models;
using Eldenix.connection.openvpn;
using Xunit;

namespace Tests {

    public class ManagementInterfaceTests {
        // Plays openvpn's side of the management interface on its fixed local port.
        [Fact]
        public void AHoldIsAnsweredWithStateOnAndHoldReleaseAndKillSendsSigterm() {
            var openvpn = new TcpListener(IPAddress.Loopback, ManagementInterface.PORT);
            openvpn.Start();
            try {
                var managementInterface = new ManagementInterface();
                openvpn.Server.ReceiveTimeout = 10000;
                using (TcpClient peer = openvpn.AcceptTcpClient()) {
                    peer.ReceiveTimeout = 10000;
                    var reader = new StreamReader(peer.GetStream());
                    var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };

                    writer.Write(">INFO:OpenVPN Management Interface Version 1\r\n>HOLD:Waiting for hold release:0\r\n");
                    Assert.Equal("state on", reader.ReadLine());
                    Assert.Equal("hold release", reader.ReadLine());

                    managementInterface.killOpenvpn();
                    Assert.Equal("signal SIGTERM", reader.ReadLine());
                    managementInterface.destroy();
                }
            } finally {
                openvpn.Stop();
            }
        }

        [Fact]
        public void APortThatOpensLateIsConnectedAndALineSplitAcrossReadsIsAnswered() {
            var managementInterface = new ManagementInterface();
            Thread.Sleep(300);
            var openvpn = new TcpListener(IPAddress.Loopback, ManagementInterface.PORT);
            openvpn.Start();
            try {
                openvpn.Server.ReceiveTimeout = 10000;
                using (TcpClient peer = openvpn.AcceptTcpClient()) {
                    peer.ReceiveTimeout = 10000;
                    var reader = new StreamReader(peer.GetStream());
                    var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };

                    writer.Write(">HO");
                    Thread.Sleep(300);
                    writer.Write("LD:Waiting for hold release:0\r\n");
                    Assert.Equal("state on", reader.ReadLine());
                    Assert.Equal("hold release", reader.ReadLine());
                }
            } finally {
                managementInterface.destroy();
                openvpn.Stop();
            }
        }
    }

    public class CountryTests {
        static Server NewServer(string name, string priority) {
            return new Server(name, name, name + ".vpn.example", "443", priority, "10", false);
        }

        [Fact]
        public void ServersAreSortedByPriorityAfterAutoAndTheBestIsTheLowestPositive() {
            var germany = new Country("de", "2", new List<Server> { NewServer("de2", "5"), NewServer("de0", "0"), NewServer("de1", "1") }, true);

            Assert.Equal("DE", germany.code);
            Assert.Same(Server.AUTO, germany.servers[0]);
            Assert.Equal(new[] { "de0", "de1", "de2" }, germany.servers.GetRange(1, 3).ConvertAll(s => s.name));
            Assert.Equal("de1", germany.getBestServer.name);
            Assert.Same(Server.AUTO, germany.getSelectedServer);
        }

        [Fact]
        public void CountriesSortWithAutoFirstAndLockedLast() {
            var locked = new Country("fr");
            var second = new Country("de", "2", new List<Server>(), true);
            var first = new Country("nl", "1", new List<Server>(), true);
            var countries = new List<Country> { locked, second, Country.AUTO, first };

            countries.Sort(Country.compareByPriority);
            Assert.Equal(new[] { Country.AUTO, first, second, locked }, countries);

            countries.Sort(Country.compareByName);
            Assert.Same(Country.AUTO, countries[0]);
            Assert.Equal(new[] { "DE", "NL" }, new[] { countries[1].code, countries[2].code });
            Assert.Same(locked, countries[3]);

            var belgium = new Country("be");
            var lockedOnes = new List<Country> { locked, belgium };
            lockedOnes.Sort(Country.compareByName);
            Assert.Equal(new[] { belgium, locked }, lockedOnes);
        }
    }
}
