// Stand-in for the DeployLX.Licensing.v5 licensing runtime, which no registry serves. It holds only
// the members that LicenseHelperBase calls and refuses every licence: Validate always throws,
// Deactivate refuses and the forms register nothing.
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace DeployLX.Licensing.v5
{
    /// <summary>
    /// Thrown when no valid licence can be had.
    /// </summary>
    public class NoLicenseException : Exception
    {
        public NoLicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Options of one validation or form request.
    /// </summary>
    public class LicenseValidationRequestInfo
    {
        public bool DontShowForms { get; set; }
    }

    /// <summary>
    /// Validates and deactivates licences. The stand-in has no licence store, so it accepts none.
    /// </summary>
    public static class SecureLicenseManager
    {
        public static SecureLicense Validate(object instance, Type type, LicenseValidationRequestInfo requestInfo)
        {
            throw new NoLicenseException("No valid licence was found; this stand-in accepts none.");
        }

        public static bool Deactivate(SecureLicense license, object instance, Type type, LicenseValidationRequestInfo requestInfo)
        {
            return false;
        }
    }

    /// <summary>
    /// What a licence carries.
    /// </summary>
    public class SecureLicense : IDisposable
    {
        public string SerialNumber { get; set; }
        public string Username { get; set; }
        public string Organization { get; set; }
        public string Type { get; set; }
        public bool IsActivation { get; set; }
        public bool IsActivated { get; set; }
        public LicenseFile LicenseFile { get; set; }
        public LimitCollection Limits { get; } = new LimitCollection();

        public SerialNumberInfo SerialNumberInfo
        {
            get { return new SerialNumberInfo(SerialNumber); }
        }

        public SecureLicense ShowRegistrationForm(object instance, Type type, LicenseValidationRequestInfo requestInfo)
        {
            return null;
        }

        public SecureLicense ShowForm(Limit limit, string formId, object instance, Type type, LicenseValidationRequestInfo requestInfo)
        {
            return null;
        }

        public void Dispose()
        {
            // The stand-in's licence holds no resources.
        }
    }

    /// <summary>
    /// The parts of a serial number.
    /// </summary>
    public class SerialNumberInfo
    {
        public SerialNumberInfo(string serialNumber)
        {
            int dash = serialNumber.IndexOf('-');
            Prefix = dash < 0 ? serialNumber : serialNumber.Substring(0, dash);
        }

        /// <summary>
        /// The serial number up to its first '-'.
        /// </summary>
        public string Prefix { get; }
    }

    /// <summary>
    /// The file that a licence was read from.
    /// </summary>
    public class LicenseFile
    {
        public LicenseFile(string location)
        {
            Location = location;
        }

        public string Location { get; }

        /// <param name="fromDisk">Deletes the file itself.</param>
        /// <param name="fromCache">The stand-in keeps no cache, so there is nothing more to drop.</param>
        public void Delete(bool fromDisk, bool fromCache)
        {
            if (fromDisk)
            {
                File.Delete(Location);
            }
        }
    }

    /// <summary>
    /// A condition of a licence, which may hold nested limits.
    /// </summary>
    public class Limit
    {
        public LimitCollection Limits { get; } = new LimitCollection();
    }

    public class LimitCollection : Collection<Limit>
    {
        /// <summary>
        /// Finds the first limit of the type, searching nested limits too when searchNested is set.
        /// </summary>
        public Limit FindLimitByType(Type type, bool searchNested)
        {
            foreach (Limit limit in this)
            {
                Limit found = type.IsInstanceOfType(limit) ? limit : searchNested ? limit.Limits.FindLimitByType(type, true) : null;
                if (null != found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Limits the number of instances, a number that the user may extend.
    /// </summary>
    public class ExtendableApplicationLimit : Limit
    {
        public int AllowedInstances { get; set; }
        /// <summary>
        /// The limit that the form for licensing more instances is opened on.
        /// </summary>
        public Limit LicensedInstances { get; set; }
    }

    /// <summary>
    /// Limits use to a number of days from when the limit started.
    /// </summary>
    public class TimeLimit : Limit
    {
        public int TimeInDays { get; set; }
        public DateTime Started { get; set; }

        public TimeMonitor GetTimeMonitor()
        {
            return new TimeMonitor(this);
        }
    }

    public class TimeMonitor
    {
        private readonly TimeLimit limit;

        public TimeMonitor(TimeLimit limit)
        {
            this.limit = limit;
        }

        public TimeSpan TimeRemaining
        {
            get { return limit.Started.AddDays(limit.TimeInDays) - DateTime.Now; }
        }
    }
}
