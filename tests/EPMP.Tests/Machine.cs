using System;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Products;
using Xunit;

// The registry and the product settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alvovio.Diag.Products.Tests
{
    /// <summary>
    /// Sets up the machine a test runs on: a registry made only of the .reg text given, no cached
    /// product settings, and TEMP set as Windows sets it.
    /// </summary>
    internal static class Machine
    {
        internal const string Silo = @"HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}";

        internal static void Load(string reg)
        {
            RegKey.Import("[-HKEY_LOCAL_MACHINE]\n" + reg);
            typeof(ProductSettingsFactory).GetField("CurrentSCProdBuildSetting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting = null;
            EPMP.CurrentProductSettings = null;
            SBE.CurrentProductSettings = null;
            EPMP.serialnumbervar = string.Empty;
            if (Environment.GetEnvironmentVariable("TEMP") == null)
                Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
        }

        /// <summary>
        /// The silo key of an installed product, as .reg text.
        /// </summary>
        internal static string Product(string name, string version)
        {
            return $"[{Silo}]\n\"PRODUCTNAME\"=\"{name}\"\n\"PRODUCTVERSION\"=\"{version}\"\n";
        }
    }
}
