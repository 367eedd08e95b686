/*
 * Tracks which client names hold a license and when each last checked in, up to a fixed count.
 * AllocateLicense adds or renews an entry, NotifyLicenseInUse renews an existing one, and
 * ReturnLicense removes one. A repeating timer drops entries left unrenewed for more than 330
 * seconds. Adds and removals take SyncRoot, and LicenseAllocated or LicenseReleased is raised
 * after the change, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galretia.PhoenixTakeOff.LicensingNetworkClient;
using System.Net.NetworkInformation;
using System.Timers;

namespace Galretia.NetworkLicenseServer
{
	public class LicenseManager : IDisposable
	{
	    internal readonly object SyncRoot = new object();

		internal readonly int ConfigurationMode;
		internal readonly Version MaxSupportedVersion;
	    internal readonly int MaxLicenseCount;
		/// <summary>
		/// Maps each client name to the time of its last allocation or renewal, which the expiry
		/// sweep compares against.
		/// </summary>
		internal readonly Dictionary<string, DateTime> Allocations;
	    internal readonly Timer ExpiryTimer;

		public event EventHandler<string> LicenseAllocated;
		public event EventHandler<string> LicenseReleased;

        public LicenseManager(int licenseConfiguration, Version maxSupportedVersion, int maxLicenseCount)
		{
			ConfigurationMode = licenseConfiguration;
			MaxSupportedVersion = maxSupportedVersion;
			MaxLicenseCount = maxLicenseCount;
            Allocations = new Dictionary<string, DateTime>(maxLicenseCount);
            // The interval is in milliseconds, so the sweep runs every 330 seconds, the same span
            // used as the age limit. AutoReset keeps it firing until Dispose.
            ExpiryTimer = new Timer(330000) { AutoReset = true };  
            ExpiryTimer.Elapsed += HandleTimerElapsed;
            ExpiryTimer.Enabled = true;   
		}

		public int LicenseConfiguration => ConfigurationMode;

        public int SupportedLicensesCount => MaxLicenseCount;

        public string[] AllocatedLicenses => Allocations.Keys.ToArray();

        public LicenseInfo AllocateLicense(LicenseRequest licenseRequest)
        {
            // With no free slots every request is refused, including one from a name that already
            // holds a license, because this check comes before the renewal branch.
            int availableLicenseCount = MaxLicenseCount - Allocations.Count;
            if (availableLicenseCount == 0 
                || (licenseRequest.AppVersion > MaxSupportedVersion)
                || licenseRequest.ApplicationId != NetworkConfiguration.AppId)
            {
                return getLicenseInfo(false);
            }
            if (Allocations.ContainsKey(licenseRequest.Name))
            {
                // A repeat request from an existing holder only refreshes its timestamp and raises
                // no event.
                Allocations[licenseRequest.Name] = DateTime.Now;
            }
            else    
            {
                lock(SyncRoot)
                    Allocations.Add(licenseRequest.Name, DateTime.Now);
                LicenseAllocated?.Invoke(this, licenseRequest.Name);
            }
            return getLicenseInfo(true);
        }

        public void ReturnLicense(ClientId clientId)
        {
            if (!Allocations.ContainsKey(clientId.Name))
                return;
            lock(SyncRoot)
                Allocations.Remove(clientId.Name);
            LicenseReleased?.Invoke(this, clientId.Name);
        }

        public bool NotifyLicenseInUse(ClientId clientId)
        {
            if (!Allocations.ContainsKey(clientId.Name))
                return false;
            Allocations[clientId.Name] = DateTime.Now;
            return true;
        }

        private LicenseInfo getLicenseInfo(bool isAllocated)
        {
            var licenseInfo = new LicenseInfo();
            licenseInfo.IsAllocated = isAllocated;
            licenseInfo.LicenseType = isAllocated ? ConfigurationMode : -1;
            return licenseInfo;
        }

        private void RemoveOlderThanSeconds(int olderThanSeconds)
        {
            if (Allocations.Count == 0)
                return;
            var now = DateTime.Now;
            // Keys are gathered first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            var elementsToRemove = new List<string>();
            foreach (var licenseEntry in Allocations)
            {
                var lastUsed = licenseEntry.Value;
                // Age is truncated to whole seconds and must exceed the limit: 330.9 s gives 330
                // and is kept, while 331 s is removed. With a 330-second tick, an entry renewed 1
                // s after a sweep is 329 s old at the next sweep and 659 s at the one after, so it
                // can live nearly 660 s.
                if ((int)(now - lastUsed).TotalSeconds > olderThanSeconds)
                    elementsToRemove.Add(licenseEntry.Key);
            }

            if (elementsToRemove.Count == 0)
                return;

            lock(SyncRoot)
            {
                foreach (var element in elementsToRemove)
                    Allocations.Remove(element);
            }

            // One release event per removed name.
            if (LicenseReleased != null)
            {
                foreach (var element in elementsToRemove)
                    LicenseReleased(this, element);
            }
        }

        private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            RemoveOlderThanSeconds(330);
        }

        public void Dispose()
        {
            // This stops further sweeps, and current allocations stay as they are.
            ExpiryTimer.Dispose();
        }
	}
}
