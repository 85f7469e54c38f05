using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Framework;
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
        internal const string Scs = "Alvovio Endpoint Protection Cloud";
        internal const string EPCloud = "Alvovio Endpoint Protection";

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
        internal static string Product(string name, string version = "22.20.2.57")
        {
            return $"[{Silo}]\n\"PRODUCTNAME\"=\"{name}\"\n\"PRODUCTVERSION\"=\"{version}\"\n";
        }

        /// <summary>
        /// Loads the machine and gives the EPMP product after the host's OnInit.
        /// </summary>
        internal static EPMP Epmp(string reg)
        {
            Load(reg);
            EPMP product = new EPMP() { Db = new Db() };
            product.OnInit();
            return product;
        }

        /// <summary>
        /// The value of the one row of a table with that name.
        /// </summary>
        internal static string Row(Db db, string table, string name)
        {
            return db.Rows.Single(r => r.Table == table && r.Name == name).Value;
        }

        internal static string Reg(string key, string name)
        {
            return RegKey.Open(key, SystemView.Default).GetStringValue(name, null);
        }
    }
}
