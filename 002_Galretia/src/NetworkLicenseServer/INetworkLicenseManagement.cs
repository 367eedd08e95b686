/*
 * WCF contract for reading the license server's configuration and its allocated licenses.
 */
using System.ServiceModel;

namespace Galretia.NetworkLicenseServer
{
    [ServiceContract]
    public interface INetworkLicenseManagement
    {
        [OperationContract]
        ServerLicenseConfig GetServerConfiguration();

        [OperationContract]
        string[] GetAllocatedLicenses();
    }
}
