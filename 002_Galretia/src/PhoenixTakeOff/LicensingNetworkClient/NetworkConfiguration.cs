/*
 * Shared constants for the licensing client: two intervals and a fixed application Guid.
 */
using System;

namespace Galretia.PhoenixTakeOff.LicensingNetworkClient
{
    public static class NetworkConfiguration
    {
        public const double LicensePulseInterval = 300000.0;
        /// <summary>
        /// Exceeds the pulse interval by 30000, so the cleanup interval outlasts one pulse
        /// interval.
        /// </summary>
        public const double CleanUpTimerInterval = 330000.0;
        internal static readonly Guid applicationId = new Guid("025121cd-3f27-4cc5-8a1e-81fea07f8c83");

        public static Guid AppId
        {
            get
            {
                return NetworkConfiguration.applicationId;
            }
        }
    }
}
