/*
 * Unit tests of LicenseHelperBase, run through a nested subclass that exposes the protected
 * License and UseLicense so each test can hand in a hand-built SecureLicense. They check the
 * unlicensed defaults, how the serial prefix picks the edition, how university serials are
 * accepted or rejected, the text from GetLicenseInfo, forms that return no licence, and what
 * disposal clears.
 */
using System;
using System.IO;
using DeployLX.Licensing.v5;
using Galretia.PhoenixTakeOff.LicensingCommon;
using Xunit;

namespace Security.Tests
{
    public class LicensingTests
    {
        private class Helper : LicenseHelperBase
        {
            public SecureLicense Held => License;
            public void Use(SecureLicense license) => UseLicense(license);
        }

        /// <summary>
        /// Fixes the type, user and organisation so the tooltip assertions can name them; the
        /// limits are added at top level in the order given.
        /// </summary>
        private static SecureLicense Licence(string serial, params Limit[] limits)
        {
            var license = new SecureLicense { SerialNumber = serial, Type = "Full", Username = "Ann", Organization = "Acme" };
            foreach (Limit limit in limits)
            {
                license.Limits.Add(limit);
            }
            return license;
        }

        [Fact]
        public void WithoutALicenceNothingIsLicensed()
        {
            var helper = new Helper();
            // Validate in the referenced DeployLX namespace always throws NoLicenseException, so
            // Initialise reports false and keeps the exception as LastError instead of letting it
            // escape.
            Assert.False(helper.Initialise());
            Assert.IsType<NoLicenseException>(helper.LastError);
            Assert.Equal("Not licensed.", helper.GetLicenseInfo());
            // With no licence held, DeactivateUninitialised still reports true, while the form and
            // extension calls report false and the count reads zero.
            Assert.True(helper.DeactivateUninitialised());
            Assert.False(helper.ReShowRegistrationForm());
            Assert.False(helper.ExtendSharedInstances());
            Assert.Equal(0, helper.SharedInstances);
            Assert.False(helper.HasActivation);
            Assert.False(helper.IsActivated);
            Assert.Equal(LicenseEdition.Unknown, helper.Edition);
        }

        /// <summary>
        /// Only the part before the first '-' decides the edition: "TRYSA-0001" has prefix TRYSA
        /// and gives Evaluation, and a prefix with no mapping, such as ABCDE, gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("TRYSA-0001", LicenseEdition.Evaluation)]
        [InlineData("PROTS-0001", LicenseEdition.ProfessionalTerminalServices)]
        [InlineData("ABCDE-0001", LicenseEdition.Unknown)]
        public void EditionComesFromTheSerialPrefix(string serial, LicenseEdition expected)
        {
            var helper = new Helper();
            helper.Use(Licence(serial));
            Assert.Equal(expected, helper.Edition);
        }

        [Fact]
        public void OnlyApprovedUniversitySerialsAreTaken()
        {
            var helper = new Helper();
            // This full serial is taken as Educational; the next serial shares the UNISA prefix
            // but not the rest, so it is rejected.
            helper.Use(Licence("UNISA-SERIAL-PLACEHOLDER-03"));
            Assert.Equal(LicenseEdition.Educational, helper.Edition);

            // A real temporary file lets the test see that rejecting the licence removes its file
            // from disk.
            string path = Path.GetTempFileName();
            var rejected = Licence("UNISA-OTHER");
            rejected.LicenseFile = new LicenseFile(path);
            // Rejection throws a plain Exception, which Assert.Throws matches by exact type, and
            // leaves no licence held, so the edition falls back to Unknown.
            Exception error = Assert.Throws<Exception>(() => helper.Use(rejected));
            Assert.Equal("Invalid University License", error.Message);
            Assert.False(File.Exists(path));
            Assert.Null(helper.Held);
            Assert.Equal(LicenseEdition.Unknown, helper.Edition);
        }

        [Fact]
        public void TooltipNamesTheLicenseeAndTheInstances()
        {
            var helper = new Helper();
            // The instance limit sits one level down inside an outer Limit, so finding 3 shows the
            // search reaches nested limits; the expected text is written with CRLF and converted
            // so it matches this platform's newline.
            helper.Use(Licence("STDTS-0001", new Limit { Limits = { new ExtendableApplicationLimit { AllowedInstances = 3 } } }));
            Assert.Equal(3, helper.SharedInstances);
            Assert.Equal("Full\r\nLicensed to: Ann (Acme)\r\nShared Instances: 3\r\n".Replace("\r\n", Environment.NewLine), helper.GetLicenseInfo());

            // With a PROSA serial the same instance count is labelled Client Licenses instead of
            // Shared Instances.
            helper.Use(Licence("PROSA-0001", new ExtendableApplicationLimit { AllowedInstances = 2 }));
            Assert.Contains("Client Licenses: 2", helper.GetLicenseInfo());
        }

        [Fact]
        public void TooltipCountsAPartDayLeftOfAnEvaluation()
        {
            var helper = new Helper();
            // Started 25 days 21 hours ago with a 30-day limit leaves 4 days 3 hours, which the
            // tooltip shows as 5, so a part day counts as a whole day left.
            var timeLimit = new TimeLimit { TimeInDays = 30, Started = DateTime.Now.AddDays(-25).AddHours(-21) };
            helper.Use(Licence("TRYSA-0001", timeLimit));
            Assert.StartsWith("Full (5 / 30 days left)", helper.GetLicenseInfo());
        }

        [Fact]
        public void FormsThatRegisterNothingKeepTheLicence()
        {
            var helper = new Helper();
            var license = Licence("PROSA-0001", new ExtendableApplicationLimit { AllowedInstances = 2 });
            helper.Use(license);
            // Both forms return null here; each call then reports false and the helper keeps the
            // very same licence object.
            Assert.False(helper.ReShowRegistrationForm());
            Assert.False(helper.ExtendSharedInstances());
            Assert.Same(license, helper.Held);
        }

        [Fact]
        public void ActivationAndOrganisationUntilDisposed()
        {
            var helper = new Helper();
            var license = Licence("PROSA-0001");
            // Both flags are set so the test can see HasActivation and IsActivated taken from the
            // licence.
            license.IsActivation = true;
            license.IsActivated = true;
            helper.Use(license);
            Assert.True(helper.HasActivation);
            Assert.True(helper.IsActivated);
            Assert.Equal("Acme", helper.Organization);

            ((IDisposable)helper).Dispose();
            // After disposal through IDisposable the held licence is gone, and edition and
            // activation read as unlicensed again.
            Assert.Null(helper.Held);
            Assert.Equal(LicenseEdition.Unknown, helper.Edition);
            Assert.False(helper.HasActivation);
        }
    }
}
