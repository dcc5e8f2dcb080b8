// Stand-in for Syncfusion.Licensing (the Syncfusion.Licensing package): keeps the keys it is given
// and accepts none of them, so the controls run as the vendor's unlicensed builds do (they still
// work) and a notice is logged for each key.
using System;
using System.Collections.Generic;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static readonly List<string> keys = new List<string>();

        public static void RegisterLicense(string licenseKey)
        {
            lock (keys)
            {
                keys.Add(licenseKey);
            }
            Console.Error.WriteLine("Syncfusion: the license key is not valid; running unlicensed.");
        }
    }
}
