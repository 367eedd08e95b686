/*
 * WCF contract for clients to request, release and confirm use of a license.
 */
using System.ServiceModel;

namespace Galretia.NetworkLicenseServer
{
	[ServiceContract]
	public interface INetworkLicenseProvider
	{
		[OperationContract]
		LicenseInfo RequestLicense(LicenseRequest licenseRequest);
		/// <summary>
		/// One-way, so callers get no reply or fault back.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ReleaseLicense(ClientId clientId);
		[OperationContract]
		bool NotifyLicenseInUse(ClientId clientId);
	}
}
