/*
 * Exposes LicenseManager over WCF as two services. The management service reports configuration
 * and current holders, and the provider service lets clients request, release and renew licenses.
 * Each holds the LicenseManager given to its constructor and forwards every call to it.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace Galretia.NetworkLicenseServer
{
    /// <summary>
    /// A single instance handles every call, one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class NetworkLicenseManagement : INetworkLicenseManagement
    {
        internal readonly LicenseManager Manager;

        public NetworkLicenseManagement(LicenseManager licenseManager)
        {
            Manager = licenseManager;
        }

        public ServerLicenseConfig GetServerConfiguration()
        {
            var result = new ServerLicenseConfig();
            result.LicenseType = Manager.LicenseConfiguration;
            result.SupportedLicenseCount = Manager.SupportedLicensesCount;
            return result;
        }

        public string[] GetAllocatedLicenses()
        {
            return Manager.AllocatedLicenses;
        }
    }

    /// <summary>
    /// A single instance with concurrent calls allowed, so requests can reach LicenseManager on
    /// several threads at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class NetworkLicenseProvider : INetworkLicenseProvider
    {
        internal readonly LicenseManager Manager;

        public NetworkLicenseProvider(LicenseManager licenseManager)
        {
            Manager = licenseManager;
        }

        public LicenseInfo RequestLicense(LicenseRequest licenseRequest)
        {
            return Manager.AllocateLicense(licenseRequest);
        }

        public void ReleaseLicense(ClientId clientId)
        {
            Manager.ReturnLicense(clientId);
        }

        public bool NotifyLicenseInUse(ClientId clientId)
        {
            return Manager.NotifyLicenseInUse(clientId);
        }
    }
}
