/*
 * Runs a console licence server: one LicenseManager, built from three app settings, backs two WCF
 * service hosts, one that hands out seats and one for management, and the manager's allocation and
 * release events are echoed to the console until Enter is pressed.
 */
using System;
using System.Configuration;
using System.ServiceModel;

namespace Galretia.NetworkLicenseServer
{
    internal static class Program
    {
        private static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            using (var manager = new LicenseManager(int.Parse(settings["LicenseConfiguration"]),
                Version.Parse(settings["MaxSupportedVersion"]), int.Parse(settings["MaxLicenseCount"])))
            {
                manager.LicenseAllocated += (sender, name) => Console.WriteLine("Licence allocated to {0}", name);
                manager.LicenseReleased += (sender, name) => Console.WriteLine("Licence released by {0}", name);
                var providerHost = new ServiceHost(new NetworkLicenseProvider(manager));
                var managementHost = new ServiceHost(new NetworkLicenseManagement(manager));
                providerHost.Open();
                managementHost.Open();
                Console.WriteLine("Network licence server started; press Enter to stop.");
                // Blocks until a line is read or input ends; both hosts then close before the
                // using block disposes the manager.
                Console.ReadLine();
                providerHost.Close();
                managementHost.Close();
            }
        }
    }
}
