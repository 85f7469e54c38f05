/*
 * Plugs one security product into the diagnostic framework. OnInit fetches build settings once
 * into a static field that every instance shares, stamps the master GUID on them, and derives the
 * name, version and status. CollectProduct then records product info and uses the installed
 * application name to pick a serial-number variable name and a summary flow document. It also sets
 * the RID and writes the help links. GetNISDefinitionDates later reads the static settings and
 * serialnumbervar, so OnInit and CollectProduct must run before it. RecognizedVersions lists the
 * known builds per product, and LookupFix maps autofix ids to handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Win.DataProtection;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Also implements IAutofixProductPlugin through LookupFix. Name and ShortName report the two
    /// fields below, which OnInit overwrites from the shared settings.
    /// </summary>
    public class EPMP : EPMPProductWrite, IAutofixProductPlugin
    {
        /// <summary>
        /// Name returns this value only until OnInit replaces it with Prod_LongName.
        /// </summary>
        internal  string ProductName = "EPCloud_LT";
        /// <summary>
        /// ShortName returns this value until OnInit replaces it with Prod_ShortName.
        /// </summary>
        internal  string ProductShortName = "EPCloud";
        /// <summary>
        /// Because this is static, one settings object is shared by every instance and by
        /// GetNISDefinitionDates. It stays null until the first OnInit fills it, and later OnInit
        /// calls reuse it.
        /// </summary>
        public static AlvovioSecurityProductSettings CurrentProductSettings;
        /// <summary>
        /// OnInit copies this into Prod_GUID on every call, and GetNISDefinitionDates builds its
        /// registry key paths from that GUID.
        /// </summary>
        public const string SiloGUID = "{0C55C096-0F1D-4F28-AAA2-85EF591126E7}";   // Master Guid 

        #region " IProductPlugin Methods "

            #region " Public Properties "

        /// <summary>
        /// Assignments are discarded, so this value can change only through OnInit.
        /// </summary>
        public override string Name
        {
            get
            {
                return ProductName;
            }
            set
            {
                // Do Nothing.  Used by plugin environment.
            }
        }

        public override string ShortName
        {
            get
            {
                return ProductShortName;
            }
            set
            {
                // Do Nothing.  Used by plugin environment.
            }
        }

        /// <summary>
        /// Builds a fresh one-item list on each read, naming the product XML file.
        /// </summary>
        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string>() { "EPMP.xml" };
            }
        }

        /// <summary>
        /// Creates a new model and reads the current system state on every access, so nothing is
        /// cached between reads.
        /// </summary>
        public override DebugModel CurrentDebugSettings
        {
            get
            {
                NISDebugModel model = new NISDebugModel();
                model.ReadFromSystem();
                return model;
            }
        }

           #endregion

        /// <summary>
        ///     Called before CollectProduct() to init product properties.
        /// </summary>
        public override void OnInit()
        {
            // The settings are fetched only once; since the field is static, a second instance
            // reuses the settings from the first.
            if (CurrentProductSettings == null)
            {
                CurrentProductSettings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();
            }
            // Overrides whatever GUID the factory supplied, so registry lookups keyed by Prod_GUID
            // use the master GUID.
            CurrentProductSettings.Prod_GUID = SiloGUID;
            ProductName = CurrentProductSettings.Prod_LongName;
            ProductShortName = CurrentProductSettings.Prod_ShortName;
            // Version and Status are taken straight from the settings; for example, IsInstalled
            // false gives NotInstalled whatever the version is.
            IsDisplayed = true;
            // Get SCS version & status using registry parse and set relevant product properties.
            Version = CurrentProductSettings.Version;
            // this product has no FW
            Status = (CurrentProductSettings.IsInstalled) ? ProductStatus.Running : ProductStatus.NotInstalled;

        }

        /// <summary>
        /// When OnInit has not filled the settings, nothing product-specific happens, but the RID
        /// is still set and both help links are still written afterwards.
        /// </summary>
        public override void CollectProduct()
        {

            try
            {
                if (CurrentProductSettings != null)
                {
                    this.CollectProductInfo(CurrentProductSettings);
                    if (this.IsInstalled)
                    {
                        // The installed application name picks the branch. The EPCloud name yields
                        // the serial variable "NIS.SN" and the NIS summary, and the SCS name
                        // yields "SCS.SN" and the SCS summary. Any other name leaves
                        // serialnumbervar as it was.
                        if (CurrentProductSettings.Prod_InstalledAppName == EPCloudProductSettings.EPCloud_InstalledAppName)
                        {
                            serialnumbervar = "NIS.SN";
                            // Loads the summary XAML as an embedded resource of this assembly and
                            // writes it to the database as a flow document.
                            new FlowDoc("NISSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_NIS.xaml"), new ObjectName(), SdProd.ProductShortName.NIS.ToString()).Write(this.Db);
                        }
                        else if (CurrentProductSettings.Prod_InstalledAppName == SCSProductSettings.SCS_InstalledAppName)
                        {
                            serialnumbervar = "SCS.SN";
                            new FlowDoc("SCSSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_SCS.xaml"), new ObjectName(), SdProd.ProductShortName.NIS.ToString()).Write(this.Db);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during collection is logged, with message, source and stack trace
                // on separate lines, instead of propagating, so the steps after the try block
                // still run.
                string message = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Error, message);
            }

            this.SetRIDs();
            // The Home and Support links use the same page keys and the plugin's brand cast to
            // int.
            new SymHelpLink(SymHelpLink.Key.Home, "SCS_LT", "EPMP.0", (int)this.Brand).Write(this.Db);
            new SymHelpLink(SymHelpLink.Key.Support, "SCS_LT", "EPMP.0", (int)this.Brand).Write(this.Db);
        }

        public override void ReadProduct()
        {
            // Reading a stored product only restores the fixed RID; settings and help links are
            // not touched.
            this.SetRIDs();
        }

        /// <summary>
        /// Name of the database variable that receives the serial number. It stays empty until
        /// CollectProduct matches an installed application name, and GetNISDefinitionDates reads it
        /// when storing registry identifiers.
        /// </summary>
        public static string serialnumbervar = string.Empty;

        #endregion

        #region " SDCmdEngine Methods "

        /// <summary>
        /// CollectProduct and ReadProduct both call this, so the RID is set on both paths.
        /// </summary>
        private void SetRIDs()
        {
            // The RID for NIS Family is 64355 and this does NOT change for any product in the family       
            this.RId = 64355;
           
        }

        #endregion

        #region " RecognizedVersions "

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                return new List<SdProdVersion>()
                {
                    new SdProdVersion("EPCloud","18.6.0.29", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection
                    new SdProdVersion("EPCloud", "20.2.0.19", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "20.3.0.36", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "20.4.0.40", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "21.5.0.19", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.5.2.15", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.5.4.24", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.6.4.5", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.8.0.50", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.9.3.13", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.11.2.7", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.12.1.15", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.14.2.13", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.15.1.8", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.15.2.22", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported), // Endpoint Protection 
                    new SdProdVersion("EPCloud", "22.15.2.26", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Current), // Endpoint Protection 

                    new SdProdVersion("SCS", "22.6.0.46",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.6.2.20",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.8.0.50",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.9.1.12",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.9.3.13",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.10.1.10", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.11.0.41", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.11.2.7",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.14.0.54", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.15.0.88", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.15.1.8",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.16.0.247", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.16.2.22", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.16.3.21", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.16.4.15", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.17.0.183", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.17.1.50", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.17.2.47", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.18.0.213", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.18.0.222", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.19.8.65", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Supported),
                    new SdProdVersion("SCS", "22.20.2.57",  SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Current),

                };
            }
        }

        #endregion

        #region " Autofix "
        //  Load Autofix before executing diag commands (via IPlugin)
        //      IAutofixProductPlugin.AutofixHandling            
        // Else
        //  Load Autofix after diag commands are executed (via IProductPlugin)
        //      IProductPlugin.AutofixHandling
        public  IAutofixHandler LookupFix(String id)
        {
            // This check runs before the switch and ignores case, so any id containing bfe, such
            // as RHC_Bfe_Service or rhc_BFE_x, gets the Bfe handler.
            if (id.Contains("bfe",StringComparison.CurrentCultureIgnoreCase))
            {
                return new RHC_Bfe.Autofix();
            }

            // The remaining ids must match exactly, including case.
            switch (id)
            {
                case "RHC_SystemDateTime":
                    // This is the only handler built with an argument, which is true.
                    return new RHC_SystemDateTime.Autofix(true);
                case "RHC_NISProfileList":
                    return new RHC_NISProfileList.Autofix();
                case "RHC_UpdateFailure":
                    return new RHC_UpdateFailure.Autofix();
                case "RHC_CorruptedLicense":
                    return new RHC_CorruptedLicense.Autofix();
                case "RHC_Bfe_Service":
                    return new RHC_Bfe.Autofix();
                // Unknown ids yield null, which means there is no handler for that id.
                default:
                    return null;
            }
        }
        #endregion


        public override IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            // Builds the advanced debug options UI through CreateUi from the plugin DLL file name
            // and the full name of its view-model type.
            return CreateUi<IAdvancedDebugOptionsUi>("EPMP.dll", "Alvovio.Diag.Products.EPMPAdvDebugOptsVM");
        }
    }
}
