using Galretia.PhoenixTakeOff.LicensingCommon;

namespace Galretia.PhoenixTakeOff.LicensingCustomisation
{
    public static class LicenseEditionExtension
    {
        /// <summary>
        /// Gets whether the edition is one of the Terminal Services editions.
        /// </summary>
        public static bool IsTerminalServices(this LicenseEdition edition)
        {
            return edition == LicenseEdition.StandardTerminalServices
                || edition == LicenseEdition.ProfessionalTerminalServices
                || edition == LicenseEdition.LiteTerminalServices;
        }
    }
}
