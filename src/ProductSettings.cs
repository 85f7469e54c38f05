/*
 * Determines once per process which endpoint product is installed by reading the product registry
 * key, and builds a settings object of the matching type. PRODUCTNAME is consulted first and
 * SERVICENAME second. A recognized name yields an installed EPCloudProductSettings or
 * SCSProductSettings. PRODUCTVERSION then fills Version, whose setter splits it into numeric
 * parts. The settings types supply the product names, the service list, and the service and
 * process names, with EPCloud mapped to "NIS".
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.SdOVal;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products.NAV.Helpers;
using Alvovio.Diag.Status;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Products.Report.Selsarex;
using System.ServiceProcess;

namespace Alvovio.Diag.Products
{
    public class ProductSettingsFactory
    {
        /// <param name="product">returns product settings</param>
        internal bool Installed(out AlvovioSecurityProductSettings product)
        {
            // The factory caches its result, so every call yields the same object; product is
            // non-null even when this method returns false.
            product = GetCurrentSCProductBuildSetting();
            return product != null && product.IsInstalled;
        }

        /// <summary>
        /// Public copy that is assigned only when the detected product is installed, so it stays
        /// null on a machine where neither product is found.
        /// </summary>
        public static AlvovioSecurityProductSettings CurrentAlvovioSecurityProdBuildSetting;
        private static AlvovioSecurityProductSettings CurrentSCProdBuildSetting;


        /// <summary>
        /// The first call reads the registry and caches the result. Later calls return the cached
        /// object without rereading, so an install or removal after the first call is not seen.
        /// </summary>
        public static AlvovioSecurityProductSettings GetCurrentSCProductBuildSetting()
        {
            if (CurrentSCProdBuildSetting == null)
            {
                string ProductName = String.Empty;
                RegKey sdSoftwareRegKey;
                // Until a name matches, the result is an EPCloudProductSettings with IsInstalled
                // false; a missing key or unrecognized names leave it that way.
                CurrentSCProdBuildSetting = new EPCloudProductSettings(); // default is SBE
                try
                {
                    sdSoftwareRegKey = RegKey.Open(@"HKLM\Software\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}", SystemView.Default);
                }
                catch
                {
                    // A key that cannot be opened is treated as absent, so both name checks and
                    // the version read are skipped.
                    sdSoftwareRegKey = null;
                }

                if (sdSoftwareRegKey != null)
                {
                    // PRODUCTNAME takes precedence over SERVICENAME
                    try
                    {
                        ProductName = sdSoftwareRegKey.GetStringValue("PRODUCTNAME", "");
                        if (!ProductName.IsNullOrEmpty())
                        {
                            // Matching is exact and case-sensitive. For example, "Alvovio Endpoint
                            // Protection" gives EPCloud settings, while the same words in other
                            // casing fall through to SERVICENAME.
                            switch (ProductName)
                            {
                                case ("Endpoint Protection.cloud"):
                                case ("Alvovio Endpoint Protection"):
                                    CurrentSCProdBuildSetting = new EPCloudProductSettings { IsInstalled = true };
                                    break;
                                case ("Alvovio Unified Endpoint Protection"):
                                case ("Alvovio Endpoint Protection Cloud"):
                                    CurrentSCProdBuildSetting = new SCSProductSettings { IsInstalled = true };
                                    break;
                            }
                        }

                        // SERVICENAME is tried when PRODUCTNAME is missing, empty or unrecognised.
                        if (!CurrentSCProdBuildSetting.IsInstalled)
                        {
                            ProductName = sdSoftwareRegKey.GetStringValue("SERVICENAME", "");
                            if (!ProductName.IsNullOrEmpty())
                            {
                                // Three names are accepted here, so "Alvovio Endpoint Protection"
                                // is recognized only from PRODUCTNAME. Example: PRODUCTNAME
                                // "Other" with SERVICENAME "Endpoint Protection.cloud" gives
                                // installed EPCloud settings.
                                switch (ProductName)
                                {
                                    case ("Endpoint Protection.cloud"):
                                        CurrentSCProdBuildSetting = new EPCloudProductSettings { IsInstalled = true };
                                        break;
                                    case ("Alvovio Unified Endpoint Protection"):
                                    case ("Alvovio Endpoint Protection Cloud"):
                                        CurrentSCProdBuildSetting = new SCSProductSettings { IsInstalled = true };
                                        break;
                                }
                            }
                        }
                    }
                    catch { }
                }
                if (CurrentSCProdBuildSetting.IsInstalled)
                {
                    // The version text is parsed by the Version setter, which throws on a part
                    // that isn't numeric, such as an empty version. The product stays installed.
                    try
                    {
                        CurrentSCProdBuildSetting.Version = sdSoftwareRegKey.GetStringValue("PRODUCTVERSION", "");
                    }
                    catch { }
                }
                if (sdSoftwareRegKey != null)
                {
                    // The key is released only after the version read, which still uses it.
                    sdSoftwareRegKey.Dispose();
                }
                CurrentSCProdBuildSetting = CurrentSCProdBuildSetting ?? new SCSProductSettings();
                if (CurrentSCProdBuildSetting.IsInstalled)
                {
                    CurrentAlvovioSecurityProdBuildSetting = CurrentSCProdBuildSetting;
                }
            }
            return CurrentSCProdBuildSetting;
        }
    }

    /// <summary>
    /// data driven on a per product basis
    /// </summary>
    public abstract class AlvovioSecurityProductSettings : IServiceSettings
    {
        // ReSharper disable InconsistentNaming
        public string Prod_GUID { get; set; }
        public string Prod_SearchKbUrl { get; set; }
        public string Prod_BrowseForumUrl { get; set; }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// For picking InstalledAppName from the list of installed apps in programs and features
        /// </summary>
        public abstract string Prod_InstalledAppName { get; }

        public abstract string Prod_ShortName { get; }

        public abstract string Prod_LongName { get; }

        public int MajorVersion { get; internal set; }
        public int MinorVersion { get; internal set; }
        public int PatchVersion { get; internal set; }
        public int BuildVersion { get; internal set; }

        private string _Version;
        public string Version
        {
            get { return _Version; }
            set
            {
                // Assigning the same text again skips parsing and leaves the numeric parts
                // untouched.
                if (_Version != value)
                {
                    _Version = value;
                    string[] parts = _Version.Split('.');
                    // When Convert.ToInt32 throws on a non-numeric part, _Version already holds
                    // the new text and the parts before the bad one are already stored.
                    if (parts.Length >= 1) MajorVersion = Convert.ToInt32(parts[0]);
                    if (parts.Length >= 2) MinorVersion = Convert.ToInt32(parts[1]);
                    if (parts.Length >= 3) PatchVersion = Convert.ToInt32(parts[2]);
                    if (parts.Length >= 4) BuildVersion = Convert.ToInt32(parts[3]);
                }
            }
        }
        /// <summary>
        /// The factory sets this to true when a registry name matches.
        /// </summary>
        public bool IsInstalled { get; set; }

        public abstract List<ScService> Services { get; }

        public virtual string ServiceName
        {
            get
            {
                // EPCloud translates to "NIS" for both ServiceName and ProcessName; SCS returns
                // "SCS" unchanged.
                return Prod_ShortName == "EPCloud" ? "NIS" : Prod_ShortName;
            }
        }

        public virtual string ProcessName
        {
            get
            {
                return Prod_ShortName == "EPCloud" ? "NIS" : Prod_ShortName;
            }
        }
    }

    public class EPCloudProductSettings : AlvovioSecurityProductSettings
    {
        /// <summary>
        /// Static and assignable; SBE compares the detected app name against this field to decide
        /// whether to hide the product.
        /// </summary>
        public static string EPCloud_InstalledAppName = "Endpoint Protection Small Business Edition";

        public override string Prod_InstalledAppName
        {
            get
            {
                return EPCloud_InstalledAppName;
            }
        }

        public override string Prod_ShortName
        {
            get
            {
                return "EPCloud";
            }
        }

        public override string Prod_LongName
        {
            get
            {
                return "EPCloud_LT";
            }
        }

        public override List<ScService> Services
        {
            // Both settings types return the same NISServices list.
            get { return NISServices.CurrentServices; }
        }
    }

    public class SCSProductSettings : AlvovioSecurityProductSettings
    {
        public static string SCS_InstalledAppName = "Alvovio Endpoint Protection Cloud";

        public override string Prod_InstalledAppName
        {
            get
            {
                return SCS_InstalledAppName;
            }
        }

        public override string Prod_ShortName
        {
            get
            {
                return "SCS";
            }
        }

        public override string Prod_LongName
        {
            get
            {
                return "SCS_LT";
            }
        }

        public override List<ScService> Services
        {
            get { return NISServices.CurrentServices; }
        }
    }
}
