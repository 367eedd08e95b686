using System;
using Galretia.PhoenixTakeOff.LicensingCommon;

namespace Example
{
    internal class LicenseHelper : LicenseHelperBase
    {
    }

    internal static class Program
    {
        private static void Main()
        {
            var helper = new LicenseHelper();
            Console.WriteLine("Initialise: {0}", helper.Initialise());
            Console.WriteLine("Edition: {0}", helper.Edition);
            // LastError is read before GetLicenseInfo, whose validation with forms hidden clears it.
            Console.WriteLine("Last error: {0}", helper.LastError?.Message);
            Console.WriteLine(helper.GetLicenseInfo());
        }
    }
}
