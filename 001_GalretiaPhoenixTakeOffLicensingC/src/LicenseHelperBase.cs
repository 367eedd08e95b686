/*
 * Loads a DeployLX license lazily, checks it, and exposes what it grants as a LicenseEdition plus
 * a few counts and flags. Most public members go through CheckValidLicense, which validates only
 * while no license is held and passes the result to UseLicense. UseLicense disposes any previous
 * license, rejects a university serial that is not on the allow list, and derives the edition from
 * the serial prefix. The license, edition and lastError fields are the shared state, and Clear
 * resets the first two. Calls that show forms, for registration or extension, also send their new
 * license through UseLicense, while GetLicenseInfo builds a text summary without showing forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Galretia.PhoenixTakeOff.LicensingCustomisation;
using DeployLX.Licensing.v5;

namespace Galretia.PhoenixTakeOff.LicensingCommon
{
    /// <summary>
    /// Base class for managing licenses.
    /// </summary>
    public class LicenseHelperBase : IDisposable
    {
        #region "Private Fields"
        /// <summary>
        /// Null until UseLicense accepts a license; Clear disposes it and sets it back to null.
        /// </summary>
        internal SecureLicense license;
        /// <summary>
        /// Kept in step with license: set from the serial prefix when a license is accepted and
        /// reset to Unknown by Clear.
        /// </summary>
        internal LicenseEdition edition;
        /// <summary>
        /// Holds the NoLicenseException from the last failed check, and is set back to null once a
        /// validation attempt ends without that exception.
        /// </summary>
        internal NoLicenseException lastError;
        /// <summary>
        /// Allow list read by IsUniversityLicenseValid; a license whose prefix starts with UNISA is
        /// accepted only if its full serial number appears here.
        /// </summary>
        internal readonly List<string> universitySerialNumbers = new List<string>
        {
            "UNISA-SERIAL-PLACEHOLDER-01",
            "UNISA-SERIAL-PLACEHOLDER-02",
            "UNISA-SERIAL-PLACEHOLDER-03",
            "UNISA-SERIAL-PLACEHOLDER-04",
            "UNISA-SERIAL-PLACEHOLDER-05",
            "UNISA-SERIAL-PLACEHOLDER-06",
            "UNISA-SERIAL-PLACEHOLDER-07",
            "UNISA-SERIAL-PLACEHOLDER-08",
            "UNISA-SERIAL-PLACEHOLDER-09",
            "UNISA-SERIAL-PLACEHOLDER-10",
        };
        #endregion

        #region "Properties"
        /// <summary>
        /// Gets the PT licensed edition.
        /// </summary>
        public LicenseEdition Edition
        {
            get { return edition; }
        }
        /// <summary>
        /// Gets whether this is an activatable license.
        /// </summary>
        public bool HasActivation
        {
            // Reading this may trigger validation with forms allowed, so it can show licensing UI;
            // it is false when no license is obtained.
            get { return CheckValidLicense(false) && License.IsActivation; }
        }
        /// <summary>
        /// Gets whether this license is activated.
        /// </summary>
        public bool IsActivated
        {
            get { return CheckValidLicense(false) && License.IsActivated; }
        }
        /// <summary>
        /// Gets the name of the organization that purchased this license.
        /// </summary>
        public string Organization
        {
            get { return License.Organization; }
        }
        /// <summary>
        /// Gets the exception encountered when getting the license or null.
        /// </summary>
        public NoLicenseException LastError
        {
            get { return lastError; }
        }
        /// <summary>
        /// Gets the current license.
        /// </summary>
        protected SecureLicense License
        {
            get { return license; }
            private set { license = value; }
        }
        /// <summary>
        /// Gets the number of shared instances licensed.
        /// </summary>
        public int SharedInstances
        {
            // Zero when no valid license is obtained or the license carries no
            // ExtendableApplicationLimit.
            get { return CheckValidLicense(false) && AppLimit != null ? AppLimit.AllowedInstances : 0; }
        }
        /// <summary>
        /// Gets the license for shared instances.
        /// </summary>
        protected ExtendableApplicationLimit AppLimit
        {
            // The limit is searched again on every access, so code that reads this twice queries
            // the license limits twice.
            get { return GetLimit(typeof(ExtendableApplicationLimit)) as ExtendableApplicationLimit; }
        }
        #endregion
        protected LicenseHelperBase()
        {
            edition = LicenseEdition.Unknown;
        }
        #region "Methods"
        /// <summary>
        /// Returns whether a license is held after a validation that may show licensing forms.
        /// </summary>
        public virtual bool Initialise()
        {
            return CheckValidLicense(false);
        }
        protected bool CheckValidLicense(bool isFormHidden)
        {
            try
            {
                if (null == License)
                {
                    // Forms may be shown here; a NoLicenseException is rethrown by ValidateLicense
                    // and recorded in the catch below.
                    SecureLicense secureLicense = ValidateLicense(isFormHidden);
                    // Any other exception from UseLicense, such as the invalid university license
                    // one, is not caught here and reaches the caller.
                    UseLicense(secureLicense);
                    lastError = null;
                }
                // A null result from validation, or one that UseLicense skips, leaves License null
                // and gives false.
                return null != License;
            }
            catch (NoLicenseException ex)
            {
                lastError = ex;
                return false;
            }
        }
        protected virtual void UseLicense(SecureLicense secureLicense)
        {
            // Returning on the same instance keeps Clear from disposing the license that would be
            // kept.
            if (null == secureLicense || secureLicense == License)
            {
                return;
            }
            // The old license is disposed before the new one is checked, so a rejected university
            // license leaves no license held.
            Clear();
            if (!IsUniversityLicenseValid(secureLicense))
            {
                // An unlisted university license has its file deleted and is deactivated before
                // the exception is thrown.
                secureLicense.LicenseFile.Delete(true, true);
                DeactivateUninitialised();
                throw new Exception("Invalid University License");
            }
            License = secureLicense;
            edition = GetEdition(secureLicense);
        }
        /// <summary>
        /// Deactivates a license that hasn't yet been initialised.
        /// </summary>
        public bool DeactivateUninitialised()
        {
            // Validates with forms suppressed, so a missing license gives null rather than an
            // exception; the using block disposes this separate license object on exit.
            using (SecureLicense secureLicense = ValidateLicense(true))
            {
                // Having nothing to deactivate counts as success.
                if (null == secureLicense || !secureLicense.IsActivated)
                {
                    return true;
                }
                LicenseValidationRequestInfo requestInfo = CreateRequestInfo(false);
                bool deactivated = SecureLicenseManager.Deactivate(secureLicense, this, null, requestInfo);
                if (deactivated)
                {
                    // Drops any license this helper still holds once deactivation succeeds.
                    Clear();
                }
                return deactivated;
            }
        }
        /// <summary>
        /// Reshows the registration form.
        /// </summary>
        /// <returns>True if the form is shown.</returns>
        public bool ReShowRegistrationForm()
        {
            if (null == License)
            {
                return false;
            }
            LicenseValidationRequestInfo requestInfo = CreateRequestInfo(false);
            // The form result goes through UseLicense, so an unchanged instance is kept as it is,
            // while a new one replaces and disposes the old.
            SecureLicense newLicense = License.ShowRegistrationForm(this, null, requestInfo);
            UseLicense(newLicense);
            return null != newLicense;
        }
        private SecureLicense ValidateLicense(bool dontShowForms)
        {
            LicenseValidationRequestInfo requestInfo = CreateRequestInfo(dontShowForms);
            SecureLicense result = null;
            try
            {
                result = SecureLicenseManager.Validate(this, null, requestInfo);
            }
            catch (NoLicenseException)
            {
                // With forms suppressed a missing license yields null; with forms allowed the
                // exception propagates to CheckValidLicense.
                if (!dontShowForms)
                {
                    throw;
                }
            }
            return result;
        }
        private LicenseValidationRequestInfo CreateRequestInfo(bool dontShowForms)
        {
            return new LicenseValidationRequestInfo
            {
                DontShowForms = dontShowForms
            };
        }
        private static LicenseEdition GetEdition(SecureLicense license)
        {
            if (null == license)
            {
                return LicenseEdition.Unknown;
            }
            // Three-letter prefixes are tried first, then five-letter ones, so the prefix needs at
            // least three characters, and five unless it starts with TRY, STU or NET. For example
            // PROTS gives PRO, which matches no short case, then PROTS, which gives
            // ProfessionalTerminalServices.
            switch (license.SerialNumberInfo.Prefix.Substring(0, 3))
            {
                case "TRY":
                    return LicenseEdition.Evaluation;
                case "STU":
                    return LicenseEdition.Student;
                case "NET":
                    return LicenseEdition.NetworkClient;
            }
            switch (license.SerialNumberInfo.Prefix.Substring(0, 5))
            {
                case "STDSA":
                    return LicenseEdition.StandardStandAlone;
                case "PROSA":
                    return LicenseEdition.ProfessionalStandAlone;
                case "LTESA":
                    return LicenseEdition.LiteStandAlone;
                case "STDTS":
                    return LicenseEdition.StandardTerminalServices;
                case "PROTS":
                    return LicenseEdition.ProfessionalTerminalServices;
                case "LTETS":
                    return LicenseEdition.LiteTerminalServices;
                case "STDLS":
                    return LicenseEdition.StandardNetworkServer;
                case "PROLS":
                    return LicenseEdition.ProfessionalNetworkServer;
                case "LTELS":
                    return LicenseEdition.LiteNetworkServer;
                case "UNISA":
                // UNISA and EDUSA both map to Educational; UNISA serials are also checked against
                // the allow list in UseLicense.
                case "EDUSA":
                    return LicenseEdition.Educational;
                case "EDULS":
                    return LicenseEdition.EducationalNetworkServer;
            }
            // An unrecognised prefix leaves the edition Unknown rather than failing.
            return LicenseEdition.Unknown;
        }
        private bool IsUniversityLicenseValid(SecureLicense license)
        {
            // Non-university prefixes always pass; for UNISA the full serial number, not just the
            // prefix, must be in the list.
            string key = license.SerialNumberInfo.Prefix.Substring(0, 5);
            if (key != "UNISA")
            {
                return true;
            }
            return universitySerialNumbers.Contains(license.SerialNumber);
        }
        /// <summary>
        /// Allows the user to extend shared instance licences.
        /// </summary>
        /// <returns>True if extension is allowed.</returns>
        public bool ExtendSharedInstances()
        {
            if (!CheckValidLicense(false))
            {
                return false;
            }
            if (null == AppLimit)
            {
                return false;
            }
            LicenseValidationRequestInfo requestInfo = CreateRequestInfo(false);
            // The form is shown for the licensed-instances limit, and its result replaces the
            // current license only if a different instance comes back.
            SecureLicense newLicense = License.ShowForm(AppLimit.LicensedInstances, null, this, null, requestInfo);
            UseLicense(newLicense);
            return null != newLicense;
        }
        #endregion

        protected virtual void Clear()
        {
            if (null == License)
            {
                return;
            }
            // The license is disposed before the reference is dropped, so the helper never keeps a
            // disposed license.
            License.Dispose();
            License = null;
            edition = LicenseEdition.Unknown;
        }
        /// <summary>
        /// Explicit implementation, so Dispose is reachable only through an IDisposable reference,
        /// such as in a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            Clear();
        }
        /// <summary>
        /// Gets the license information tooltip from the license object.
        /// </summary>
        public string GetLicenseInfo()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Forms are suppressed so that building the tooltip never prompts the user; the
            // builder goes unused on this path.
            if (!CheckValidLicense(true))
            {
                return "Not licensed.";
            }
            GetLicenseTypeInfo(stringBuilder);
            stringBuilder.AppendLine();
            if (null != License.Username)
            {
                stringBuilder.Append("Licensed to: ");
                // FormatOptionalInfo returns null for an empty organization, and concatenating
                // null adds nothing, so the line then holds just the user name.
                stringBuilder.AppendLine(License.Username + FormatOptionalInfo(License.Organization));
            }
            if (null != AppLimit)
            {
                // The label depends on the edition: Shared Instances when LicenseEditionExtension
                // reports terminal services, otherwise Client Licenses.
                string instancesLabel = LicenseEditionExtension.IsTerminalServices(edition) ? "Shared Instances" : "Client Licenses";
                stringBuilder.AppendFormat("{0}: {1}", instancesLabel, AppLimit.AllowedInstances);
                stringBuilder.AppendLine();
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Gets the license type information from the license object.
        /// </summary>
        protected virtual void GetLicenseTypeInfo(StringBuilder info)
        {
            info.Append(License.Type);
            if (edition == LicenseEdition.Evaluation)
            {
                // GetEvaluationInfo can return null, in which case AppendLine adds only a line
                // break.
                info.AppendLine(GetEvaluationInfo());
            }
        }
        private string GetEvaluationInfo()
        {
            if (edition != LicenseEdition.Evaluation)
            {
                return null;
            }
            TimeLimit timeLimit = License.Limits.FindLimitByType(typeof(TimeLimit), true) as TimeLimit;
            if (null == timeLimit)
            {
                return null;
            }
            int timeInDays = timeLimit.TimeInDays;
            TimeMonitor timeMonitor = timeLimit.GetTimeMonitor();
            // Whole days remaining plus one, so a partial day counts as a full day: 2 days 5 hours
            // remaining shows 3, giving " (3 / 30 days left)" for a 30-day limit.
            int daysLeft = timeMonitor.TimeRemaining.Days + 1;
            string optionalInfo = string.Format("{0} / {1} days left", daysLeft, timeInDays);
            return FormatOptionalInfo(optionalInfo);
        }
        /// <summary>
        /// Formats the specified text with parentheses.
        /// </summary>
        protected static string FormatOptionalInfo(string optionalInfo)
        {
            // Returning null for null or empty input lets callers concatenate the result without
            // adding empty parentheses.
            if (string.IsNullOrEmpty(optionalInfo))
            {
                return null;
            }
            return string.Format(" ({0})", optionalInfo);
        }
        /// <summary>
        /// Gets a specified limit by type.
        /// </summary>
        protected Limit GetLimit(Type type)
        {
            // Needs a held license, since this dereferences License; callers validate first.
            return License.Limits.FindLimitByType(type, true);
        }
    }
}
