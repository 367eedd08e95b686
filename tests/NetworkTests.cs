/*
 * Tests the network licence server both in process and as a started executable. xUnit makes a
 * fresh instance per test, so each test gets its own LicenseManager with licence type 2, maximum
 * version 10.0 and two seats, wrapped in the provider and management services, with every
 * allocation and release recorded in order. The tests cover holding and releasing a seat,
 * refusals, the timer that frees seats of silent clients, data-contract agreement between two
 * ServerLicenseConfig types, and a WCF round trip against the server process.
 */
extern alias Server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using Galretia.NetworkLicenseServer;
using Galretia.PhoenixTakeOff.LicensingNetworkClient;
using Xunit;
using ClientConfig = Server::Galretia.NetworkLicenseServer.ServerLicenseConfig;

namespace Security.Tests
{
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Arguments are licence type, maximum version and seat count, in that order, matching how
        /// the tests read them back.
        /// </summary>
        private readonly LicenseManager manager = new LicenseManager(2, new Version(10, 0), 2);
        private readonly NetworkLicenseProvider provider;
        private readonly NetworkLicenseManagement management;
        private readonly List<string> events = new List<string>();

        public NetworkTests()
        {
            provider = new NetworkLicenseProvider(manager);
            management = new NetworkLicenseManagement(manager);
            manager.LicenseAllocated += (sender, name) => events.Add("allocated " + name);
            manager.LicenseReleased += (sender, name) => events.Add("released " + name);
        }

        public void Dispose() => manager.Dispose();

        /// <summary>
        /// The defaults make a request the manager accepts: version 10.0, equal to the maximum, and
        /// the configured application id; a test overrides one part to provoke a refusal.
        /// </summary>
        private static LicenseRequest Request(string name, Version version = null, Guid? applicationId = null)
        {
            return new LicenseRequest { Name = name, AppVersion = version ?? new Version(10, 0), ApplicationId = applicationId ?? NetworkConfiguration.AppId };
        }

        [Fact]
        public void ASeatIsHeldUntilReleased()
        {
            LicenseInfo info = provider.RequestLicense(Request("pc1"));
            Assert.True(info.IsAllocated);
            Assert.Equal(2, info.LicenseType);
            // NotifyLicenseInUse answers true while the name holds a seat and false once it has
            // been released.
            Assert.True(provider.NotifyLicenseInUse(new ClientId { Name = "pc1" }));
            Assert.Equal(new[] { "pc1" }, management.GetAllocatedLicenses());
            ServerLicenseConfig config = management.GetServerConfiguration();
            Assert.Equal(2, config.LicenseType);
            Assert.Equal(2, config.SupportedLicenseCount);

            provider.ReleaseLicense(new ClientId { Name = "pc1" });
            Assert.False(provider.NotifyLicenseInUse(new ClientId { Name = "pc1" }));
            Assert.Empty(management.GetAllocatedLicenses());
            Assert.Equal(new[] { "allocated pc1", "released pc1" }, events);
        }

        [Fact]
        public void RequestsAreRefusedAboveTheMaximumVersionForAnotherAppIdAndWithoutAFreeSeat()
        {
            void AssertRefused(LicenseRequest request)
            {
                LicenseInfo info = provider.RequestLicense(request);
                Assert.False(info.IsAllocated);
                // A refusal is marked by IsAllocated being false and a LicenseType of -1.
                Assert.Equal(-1, info.LicenseType);
            }
            provider.RequestLicense(Request("pc1"));
            // 10.1 is above the 10.0 maximum, and a fresh Guid is not the configured application
            // id.
            AssertRefused(Request("pc2", new Version(10, 1)));
            AssertRefused(Request("pc3", null, Guid.NewGuid()));
            provider.RequestLicense(Request("pc4"));
            // pc1 and pc4 already fill both seats; the event list then shows that refused requests
            // raise no event.
            AssertRefused(Request("pc5"));
            Assert.Equal(new[] { "allocated pc1", "allocated pc4" }, events);
        }

        [Fact]
        public void TheTimerReleasesSeatsOfSilentClients()
        {
            var released = new ManualResetEventSlim();
            manager.LicenseReleased += (sender, name) => released.Set();
            provider.RequestLicense(Request("silent"));
            provider.RequestLicense(Request("active"));
            // Back-dates the silent client's last contact to one second beyond the clean-up
            // interval, which is in milliseconds and so divided by 1000; the 50 ms timer interval
            // makes the sweep run soon, and the active client keeps its seat.
            manager.Allocations["silent"] = DateTime.Now.AddSeconds(-NetworkConfiguration.CleanUpTimerInterval / 1000 - 1);
            manager.ExpiryTimer.Interval = 50;
            // Waits up to ten seconds for the release event rather than sleeping a fixed time.
            Assert.True(released.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "active" }, management.GetAllocatedLicenses());
            Assert.Contains("released silent", events);
        }

        [Fact]
        public void TheClientReadsTheServerConfigurationAndNotifiesChanges()
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(ServerLicenseConfig)).WriteObject(stream, new ServerLicenseConfig { LicenseType = 4, SupportedLicenseCount = 7 });
            stream.Position = 0;
            // ClientConfig is the type from the assembly aliased Server, so this reads back XML
            // written from the other ServerLicenseConfig and checks that both contracts agree on
            // names and values.
            var config = (ClientConfig)new DataContractSerializer(typeof(ClientConfig)).ReadObject(stream);
            Assert.Equal(4, config.LicenseType);
            Assert.Equal(7, config.SupportedLicenseCount);

            var changed = new List<string>();
            config.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Assigning the value already held raises nothing; only the changed count raises
            // PropertyChanged.
            config.LicenseType = 4;
            config.SupportedLicenseCount = 8;
            Assert.Equal(new[] { "SupportedLicenseCount" }, changed);
        }

        [Fact]
        public void TheStartedServerServesAWcfClientAndLogsItsSeat()
        {
            // Runs the built server under mono from the test output folder, with standard input
            // and output redirected so the test can read the banner and press Enter.
            var start = new ProcessStartInfo("mono", "GalretiaNetworkLicenseServer.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process server = Process.Start(start))
            {
                // The banner is written only after both hosts have opened, so reading it first
                // means the endpoints are ready.
                Assert.StartsWith("Network licence server started", server.StandardOutput.ReadLine());
                var binding = new BasicHttpBinding();
                // The address and basic HTTP binding must match the server's configured endpoints
                // for these channels to reach it.
                var seats = new ChannelFactory<INetworkLicenseProvider>(binding, "http://localhost:8731/NetworkLicenseProvider").CreateChannel();
                var admin = new ChannelFactory<INetworkLicenseManagement>(binding, "http://localhost:8731/NetworkLicenseManagement").CreateChannel();
                Assert.True(seats.RequestLicense(Request("pc1")).IsAllocated);
                Assert.Equal(new[] { "pc1" }, admin.GetAllocatedLicenses());
                // The started server takes its seat count from its own settings, so this 5 differs
                // from the 2 used in process.
                Assert.Equal(5, admin.GetServerConfiguration().SupportedLicenseCount);
                seats.ReleaseLicense(new ClientId { Name = "pc1" });
                Assert.Empty(admin.GetAllocatedLicenses());
                // An empty line ends the server's ReadLine, so it closes both hosts and exits; the
                // remaining output must be exactly the two event lines, with '\n' line endings.
                server.StandardInput.WriteLine();
                Assert.True(server.WaitForExit(10000));
                Assert.Equal("Licence allocated to pc1\nLicence released by pc1\n", server.StandardOutput.ReadToEnd());
            }
        }
    }
}
