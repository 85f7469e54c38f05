/*
 * Describes the cloud endpoint product to the diagnostics framework, reporting the name held in
 * ProductName (SCS_LT) and ShortName (SCS). OnInit seeds the shared static settings with the silo
 * GUID and copies their version and install state into the writer. CollectProduct maps folders
 * through the base class, then replaces the static settings with the factory's detection result.
 * It hides the product when that result is the EPCloud variant, then sets the resource id and
 * writes the report and debug help links. RecognizedVersions lists the known builds of both
 * variants.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.SdOVal;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products.NAV.Helpers;
using Alvovio.Diag.Status;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Status.Ss;
using Alvovio.Diag.Products.Report.Selsarex;
using System.Diagnostics;

namespace Alvovio.Diag.Products
{
    public class SBE : EPMPProductWrite
    {
        /// <summary>
        /// Static and shared by all SBE instances; CollectProduct overwrites it through the out
        /// argument with the factory's cached settings.
        /// </summary>
        public static AlvovioSecurityProductSettings CurrentProductSettings;
        public override string Name
        {
            get
            {
                return ProductName;
            }
            // Name and ShortName come from the internal fields below; assignments through these
            // properties are discarded.
            set { }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        internal string ProductName = "SCS_LT";
        internal string ProductShortName = "SCS";

        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string>(new string[] {
                    "EPMP.xml", 
                });
            }
        }

        public override DebugModel CurrentDebugSettings
        {
            get
            {
                // A fresh model is built and read from the system on each get, so every read
                // reflects the current settings.
                var currentDebugSettings = new NISDebugModel();
                currentDebugSettings.ReadFromSystem();
                return currentDebugSettings;
            }
        }

        /// <summary>
        /// Unlike the base class, these two checks do not also require IsInstalled; only the
        /// version status decides.
        /// </summary>
        public override bool HasDebugLogging
        {
            get { return this.VersionStatus != SdProdVersionTbl.VersionStatus.NotInstalled; }
        }

        public override bool HasAdvancedDebugOptions
        {
            get { return this.VersionStatus != SdProdVersionTbl.VersionStatus.NotInstalled; }
        }

        /// <summary>
        /// The same GUID as the registry key the factory reads. OnInit stores it as Prod_GUID, and
        /// CollectProductInfo then uses it as the silo for path mapping.
        /// </summary>
        public const string SiloGUID = "{0C55C096-0F1D-4F28-AAA2-85EF591126E7}";

        public static string serialnumbervar = string.Empty;

        public override void OnInit()
        {
            // Creates SCS settings only when none exist yet; an object already present, such as
            // one left by an earlier CollectProduct, is kept.
            if (CurrentProductSettings == null)
            {
                CurrentProductSettings = new SCSProductSettings();
            }
            CurrentProductSettings.Prod_GUID = SiloGUID;
            this.IsDisplayed = true;
            
            // Both values come from whatever settings are current. A freshly created
            // SCSProductSettings gives a null Version and a NotInstalled status.
            Version = CurrentProductSettings.Version;
            Status = CurrentProductSettings.IsInstalled ? ProductStatus.Success : ProductStatus.NotInstalled;
        }

        public override void CollectProduct()
        {
            try
            {
                if (CurrentProductSettings != null)
                {
                    // Runs with the settings in place before detection, so the paths and the silo
                    // variable use the GUID that OnInit set.
                    CollectProductInfo(CurrentProductSettings);

                    // The out argument replaces the static settings even when Installed returns
                    // false.
                    if (new ProductSettingsFactory().Installed(out CurrentProductSettings))
                    {
                        // Example: PRODUCTNAME "Endpoint Protection.cloud" yields EPCloud settings
                        // whose app name matches, so the product is hidden; SCS settings leave
                        // IsDisplayed as it was.
                        if (CurrentProductSettings.Prod_InstalledAppName == EPCloudProductSettings.EPCloud_InstalledAppName)
                        {
                            IsDisplayed = false;
                        }
                    }
               }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Diagnostic, msg);
            }
            // Placed outside the try, so the resource id and help links are written even when
            // collection threw.
            SetRIDs();

            //The report link is pretty much known. Write it at the time of snap shot.
            // Both links are written every time, whether or not the product is installed.
            new SymHelpLink(SymHelpLink.Key.Report, "SCS_LT", "EPMP.0", (int)Brand).Write(Db);

            //The report link is pretty much known. Write it at the time of snap shot.
            new SymHelpLink(SymHelpLink.Key.Oddbug, "SCS_LT", "EPMP.0", (int)Brand).Write(Db);
        }

        public override void ReadProduct()
        {
            SetRIDs();
        }

        private void SetRIDs()
        {
            // ReadProduct and CollectProduct both set this same fixed resource id.
            this.RId = 64355;
        }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // A new list is built on each read. Entries are grouped by short name, EPCloud
                // first and then SCS, and several version strings appear in both groups as
                // separate entries. The last entry of each group carries the Preview status.
                return new List<SdProdVersion>(
                        new SdProdVersion[] {
                            new SdProdVersion("EPCloud", "18.6.0.29",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "20.2.0.19",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "20.3.0.36",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "20.4.0.40",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "21.5.0.19",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.5.2.15",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),	
                            new SdProdVersion("EPCloud", "22.5.4.24",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.6.4.5",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.8.0.50",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),	
                            new SdProdVersion("EPCloud", "22.9.3.13",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.11.2.7",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.12.1.15",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.14.2.13",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.15.1.8",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("EPCloud", "22.15.2.22",		"Endpoint Protection Small Business Edition", SdProdVersionTbl.VersionStatus.Preview),

                            new SdProdVersion("SCS", "22.6.0.46",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.6.2.20",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.8.0.50",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.9.1.12",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.9.3.13",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.10.1.10",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.11.0.41",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.11.2.7",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.14.0.54",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.15.0.88",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.15.1.8",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.16.0.247",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.16.2.22",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.16.3.21",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.16.4.15",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.ServicePackOrLater),
                            new SdProdVersion("SCS", "22.17.0.183",		"Alvovio Endpoint Protection Cloud", SdProdVersionTbl.VersionStatus.Preview),
                        }
                    );
            }
        }

        public override Alvovio.Help.IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            // A new options view model is returned on each call.
            return new EPMPAdvDebugOptsVM();
        }
    }
}
