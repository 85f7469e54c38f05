using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;

using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Combo-box debug option that switches WPP event tracing for one product on or off. Tracing is
    /// on exactly when Value is non-null.
    /// </summary>
    public class SelsarexWPPOptionModel : DebugOptionComboBox
    {
        /// <summary>
        /// Static, so every instance and every clone share one wrapper. The on and off actions
        /// built below therefore act on the same tracing session.
        /// </summary>
        private static Wrapper<WppLogger> _wpp = new Wrapper<WppLogger>();

        private EPMPWPPTracingLevel _LogTraceLevel;
        private WPPLogType _Action;

        #region " Constancts & Enums "

        public enum EPMPWPPTracingLevel
        {
            Information,
            Verbose
        }

        #endregion

        #region " Ctors "
        public SelsarexWPPOptionModel(string forproduct)
        {
            ForProduct = forproduct;
            InterpretIfMissingValue = 1;
            DefaultDebugEnabledValue = DebugOption.NoChange;
            // Defaults are WinAPI logging at Information level. The InterpretIfMissingValue and
            // DefaultDebugEnabledValue setters ignore what is assigned here.
            this.Action = WPPLogType.WinAPI;
            this.LogTraceLevel = EPMPWPPTracingLevel.Information;
        }

        /// <summary>
        /// Copy constructor used by Clone. It copies Value so the clone keeps the same on/off
        /// state, and Value is copied as a reference.
        /// </summary>
        public SelsarexWPPOptionModel(SelsarexWPPOptionModel that)
        {
            ForProduct = that.ForProduct;
            Value = that.Value;
            this.Action = that.Action;
            this.LogTraceLevel = that.LogTraceLevel;
        }
        #endregion

        #region " Public Properties "
        public EPMPWPPTracingLevel LogTraceLevel
        {
            get
            {
                return _LogTraceLevel;
            }
            set
            {
                _LogTraceLevel = value;
                OnPropertyChanged("LogTraceLevel");
            }
        }

        /// <summary>
        /// Maps combo index to enum by position: 0 is Information and 1 is Verbose. An out-of-range
        /// index is cast without a check.
        /// </summary>
        public int SelectedTraceLevelIndex
        {
            get
            {
                return (int)LogTraceLevel;
            }
            set
            {
                LogTraceLevel = (EPMPWPPTracingLevel)value;
            }
        }
        public string ForProduct
        {
            get;
            set;
        }

        public WPPLogType Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
                OnPropertyChanged("Action");
            }
        }

        /// <summary>
        /// The combo index maps to WPPLogType by the enum's numeric value. Reordering that enum
        /// changes which entry the index selects.
        /// </summary>
        public override int SelectedIndex
        {
            get
            {
                return (int)this.Action;
            }
            set
            {
                this.Action = (WPPLogType)value;
            }
        }

        #endregion

        #region " Debug Option Properties and Methods "

        public override string DisplayType
        {
            get
            {
                return "ComboBoxNoLabel";
            }
        }

        public override bool RequiresReboot
        {
            get
            {
                return false;
            }
        }

        public override void PreCommit()
        {
            /* Not Needed.  Do Nothing. */
        }

        public override void Commit()
        {
            
        }

        /// <summary>
        ///     Gets CiDebugActions to turn on debug options.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                // Actions exist only when the option is enabled and uses WinAPI logging. In every
                // other case the caller gets null, not an empty list.
                if (IsAtLeastDefaultEnabled && Action == WPPLogType.WinAPI)
                {
                    return new List<IDebugActionItem>()
                    {
                        new DebugEnableWppAction(_wpp, () => new SelsarexWppLogger(ForProduct, (TraceLevel)Enum.Parse(typeof(TraceLevel), LogTraceLevel.ToString())),ForProduct),
                    };
                }
                return null;
            }
        }

        /// <summary>
        ///     Gets CiDebugActions to turn off debug options.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                // Uses the same condition as DebugActionsOn, so an off action exists only where an
                // on action could have been produced.
                if (IsAtLeastDefaultEnabled && Action == WPPLogType.WinAPI)
                {
                    return new List<IDebugActionItem>() { new DebugDisableWppAction(_wpp,ForProduct) };
                }
                return null;
            }
        }

        /// <summary>
        ///     Gets/sets debug or non-debug value internally used to configure configuration items
        /// </summary>
        public override object Value
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets/sets debug or non-debug value for display in Advanced Option dialog
        /// </summary>
        public override object DisplayValue
        {
            get
            {
                return (Value != null).ToString();
            }
            set
            {
                Value = value;
            }
        }

        /// <summary>
        ///     Gets/sets the default disabled value for turning debug off in each option's display.
        ///     If not specified or null, the CiValue is set exactly back to its value before debug options were turned on.
        /// </summary>
        public override object InitialDisabledValue
        {
            // Always null, so SetDisabledValue clears Value and the option then reads as disabled.
            get
            {
                return null;
            }
            set
            {
                // Do Nothing.  We have a logic driven way to find out the initial value (if it exists).
            }
        }

        /// <summary>
        ///     Gets/sets the value to use if, in a Query, the config value is not found.
        ///     This is a device to establish a non-default value of a certain configuration item
        ///     if the item is not found, and work is pending in the config service for a restart
        ///     to create it and set it to its default.
        /// </summary>
        public override object InterpretIfMissingValue
        {
            get
            {
                return null;
            }
            set
            {
                // Do Nothing.  We have a logic driven way to find out the initial value (if it exists).
            }
        }

        /// <summary>
        ///     Gets/sets the default enabled value for turning debug on in each option's display.
        ///     If not specified or null, the default value is "true".
        /// </summary>
        public override object DefaultDebugEnabledValue
        {
            // Always true, so SetDefaultEnabledValue sets a non-null Value and the option then
            // reads as enabled.
            get
            {
                return true;
            }
            set
            {
                // Do Nothing.  We have a logic driven way to find the default value later.
            }
        }

        /// <summary>
        ///     Returns whether the <see cref="Value"/> is equal to <see cref="DefaultDebugEnabledValue"/>.
        /// </summary>
        public override bool IsDefaultEnabled
        {
            get
            {
                // Enabled means any non-null Value. The actual value is never compared with
                // DefaultDebugEnabledValue.
                return Value != null;
            }
        }

        public override bool IsAtLeastDefaultEnabled
        {
            get
            {
                return IsDefaultEnabled;
            }
        }

        public override bool IsDebugDisabled
        {
            get
            {
                return !IsDefaultEnabled;
            }
        }


        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            // A configuration service is not used to check the current state.  Therefore, no Service restart is necessary
            return false;
        }
        #endregion

        #region " Debug Option Methods "

        public override void ReadFromSystem()
        {
            // Do nothing
        }

        public override void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }

        public override void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public override DebugOption Clone()
        {
            return new SelsarexWPPOptionModel(this);
        }

        #endregion
    }

    /// <summary>
    /// WPP logger for one product. The product name sets the session id, the output folder and the
    /// file name prefix.
    /// </summary>
    public class SelsarexWppLogger : WppLogger
    {
        private string _ForProduct;
        private List<Provider> _providerList;

        public override string ProductShortName
        {
            get
            {
                return _ForProduct;
            }
        }

        /// <summary>
        /// Return the SessionId of TraceSession.
        /// </summary>
        public override string SessionId
        {
            get
            {
                // For example, a product short name "EPCloud" gives the session id
                // "SymHelpEPCloud".
                return "SymHelp" + ProductShortName;
            }
        }


        /// <summary>
        /// Return the directory of generated ETL file.
        /// </summary>
        public override string OutputDirectory
        {
            get
            {
                // Resolves to %TEMP%\symdiag_etl\<product short name>. If TEMP is unset,
                // Path.Combine receives null and throws.
                string outputDirectory = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl" + "\\" + ProductShortName);
                // Runs on every read. CreateDirectory does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(outputDirectory);
                return outputDirectory;
            }
        }

        /// <summary>
        /// Return List of Providers to be enabled
        /// </summary>
        /// 
        public override List<Provider> ProviderList
        {
            get
            {
                // A new list is built on each read, so entries added below do not pile up across
                // calls.
                _providerList = new List<Provider>(){
                new Provider("26739461-97CC-497A-9BAC-EAA8501DFE81"), // Common Client Service
                new Provider("26EECF01-A7ED-44fe-BDA4-128982F26B3D"), // DMDF
                new Provider("95614180-1242-42d7-9127-73E7383FB864"), // DataProtection wrapper
                new Provider("E9D3F525-72D6-42d7-9716-516BBC380A79"), // DINService
                new Provider("2B57A096-D392-4b74-BA94-E719F5279A4A"), // Common Client
                new Provider("86EE033A-2259-4e4e-82BC-79C7FB353D27"), // DP_Event_Log_Module
                new Provider("A19D085E-2BF5-4cAc-9447-A842132FC7A9"), // DPULHlp
                new Provider("F3DC100B-E358-4b6f-A99B-87BD17F3799E"), // DataProtectionLib
                new Provider("ED78D096-EBF4-11DC-B20B-0017F209DE16"), // EraserService
                new Provider("4FE3F2A4-9FC2-46ff-819D-A5EE7755247A"), // FID
                new Provider("21CE9426-94D5-4569-BFDA-8316E782408B"), // grciplg
                new Provider("D149D149-D149-D149-D149-D149D149D149"), // IDSTx
                new Provider("CE38BB89-300D-4049-A502-DED5CD6A5FE3"), // Ips
                new Provider("E211DD18-5297-404a-AF6E-67B4E2C1DB36"), // ISRD
                new Provider("77DE93F7-82B7-44CF-B48A-B2C813380F24"), // LRUtil
                new Provider("E0577D16-0113-414A-9B26-8550F07CA273"), // LcService
                new Provider("35944F31-1963-43C8-8242-FC0ED8E4F7D8"), // NAVExcep
                new Provider("D150D150-D150-D150-D150-D150D150D150"), // NetProt
                new Provider("B0FAA7C1-ABD4-4d7C-B17A-E5E35DAA4114"), // NPFREnd
                new Provider("29A90309-744B-46b2-9E4A-19B95D5916DA"), // NWscSpi
                new Provider("DE9D37C1-427D-4A3A-BCD1-E26B26976366"), // NicmAgent
                new Provider("7B47BF11-0840-436B-9FD9-9C7C6D389679"), // NisSvcLib
                new Provider("60eae909-579d-4687-aaf9-a4a6f2b66f68"), // NstllCore
                new Provider("8CE8F013-5825-41fb-B9A0-497BDB32508C"), // OutboundFirewall
                new Provider("D4277768-8CC5-4742-90AE-6F0557AAD659"), // SCSLib
                new Provider("08BD2E5D-3F5D-4A1F-8DDF-F51E2CFD8FC7"), // SCSService
                new Provider("A61EAACA-B936-4166-8C6A-2369E7B55E6B"), // SSEBrClt
                new Provider("B513074F-BF61-4b2b-9FA6-03BD7AC14130"), // SSEEngProv
                new Provider("4321B91D-5F9A-413C-9E44-25694C9FE289"), // SSEEngine
                new Provider("600B6242-63F7-4B3E-AFDB-1E387DF81272"), // SSWrapper
                new Provider("5B0C049F-9CEA-4C0f-9F77-85732D03717E"), // SapEng
                new Provider("0A65EB75-9D22-44D5-959C-5DE3EB22D19C"), // SauHlpr
                new Provider("9995C2AD-2BA8-4A46-BF2A-D50CD40C8A9A"), // SauService
                new Provider("9F4BAE25-E546-4307-AC98-DB55897FE597"), // SephSvcPlgn
                new Provider("9FF3369E-B113-4DC0-9E96-A3D533A2E682"), // SmcService
                new Provider("F017AB8B-A0F2-45d6-AA9F-B8A6C20ACF72"), // TrueCommonClient
                };

                // The null check comes first, so a missing build setting skips the extra providers
                // instead of throwing.
                if (ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting != null && ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting.Prod_InstalledAppName == SCSProductSettings.SCS_InstalledAppName)
                {
                    // SCS specific Providers
                    _providerList.Add(new Provider("08BD2E5D-3F5D-4A1F-8DDF-F51E2CFD8FC7")); // SCSService
                    _providerList.Add(new Provider("9FF3369E-B113-4DC0-9E96-A3D533A2E682")); // SmcService
                }

                return _providerList;
            }
        }

        public SelsarexWppLogger(string forproduct, TraceLevel logtracelevel = TraceLevel.VERBOSE) : base()
        {
            _ForProduct = forproduct;
            // For example, "EPCloud" gives trace files named "EPCloudTraceSession_...".
            this.base_filename = forproduct + "TraceSession_";
            total_drive_space_mb = 55;
            this.LogTraceLevel = logtracelevel;
        }
    }
}
