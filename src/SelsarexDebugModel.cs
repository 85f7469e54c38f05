using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Local;
using Alvovio.Diag.Os;
using Alvovio.Diag.Schema;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Selsarex model to turn off and on debug logging.
    /// </summary>
    public abstract class SelsarexDebugModel : DebugModel
    {
        #region Debug model objects.

        /// <summary>
        /// Class for WPP logging.
        /// </summary>
        public SelsarexWPPModel WppModel { get; private set; }
        #endregion

        #region Abstract implementations

        protected override IEnumerable<DebugSubmodel> Submodels
        {
            // Only the WPP submodel takes part in commit, save and load.
            get { return new DebugSubmodel[] { WppModel}; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected SelsarexDebugModel(string product)
        {   ///Create the SelsarexWPP subcommand set
            WppModel = new SelsarexWPPModel(product);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="that"></param>
        protected SelsarexDebugModel(SelsarexDebugModel that)
        {
            /// Cloning the underneath SelsarexWPP subcommand set
            WppModel = new SelsarexWPPModel(that.WppModel);
        }
        #endregion

        #region Equality.

        public override bool Equals(DebugModel obj)
        {
            // Equality only holds against an NISDebugModel and then compares the WPP submodels.
            NISDebugModel that = obj as NISDebugModel;
            return that != null && WppModel.Equals(that.WppModel);
        }
        #endregion


        #region DebugModel Members

        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                return WppModel.DebugActionsOn;
            }
            // Setters are ignored; the action lists always come from the WPP submodel.
            set { }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                return WppModel.DebugActionsOff;
            }
            set { }
        }

        #endregion
    } ///DebugModel

    ///
    /// This sort of approaches how SelsarexGhost pack it differently being collectible in WPP.txt or PTC.etl
    ///
    public class NISDebugModel : SelsarexDebugModel
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NISDebugModel()
            : base(EPMP.CurrentProductSettings.Prod_ShortName)
        {
        }


        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="that"></param>
        public NISDebugModel(NISDebugModel that)
            : base(that)
        {
        }

        #endregion

        #region DebugModel Members

        /// <summary>
        /// Deep copy through the copy constructor, which clones the WPP submodel.
        /// </summary>
        public override DebugModel Clone()
        {
            return new NISDebugModel(this);
        }
        #endregion
    } /// NISDebugModel

    /// <summary>
    /// This manages the turning on and off of logman to collect WPP.etl file. 
    /// As wpp simplification for deployment, the SelsarexWPPModel class is only controlling which of debug level suits 
    /// for the current NIS.
    /// </summary>
    public class SelsarexWPPModel : DebugSubmodel
    {
        #region Constructors

        /// <summary>
        /// Default constructors.
        /// </summary>
        public SelsarexWPPModel(string forproduct)
        {
            /// Choose which product is the dynamic wpp settings to make. Thus deployment/pack is much simplified.
            Controls = new List<DebugOption>()
            {
                new SelsarexWPPOptionModel(forproduct),
                new DebugRegValue("", AutologgingKey, "Start", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 1 },  ///start non zero to enable
                new DebugRegValue("", AutologgingKey, "Guid", RegValueKind.String, SystemView.Default, null)
                    { InterpretIfMissingValue = string.Empty, DefaultDebugEnabledValue = "{" + System.Guid.NewGuid().ToString() + "}", Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "Status", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 0, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "BufferSize", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 128, Visible = false },  //allow big enough buffers for wpp content
                new DebugRegValue(string.Empty, AutologgingKey, "MaximumBuffers", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 30, Visible = false },   //the less buffers the less data, but allow enough for WPP
                new DebugRegValue(string.Empty, AutologgingKey, "MinimumBuffers", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 10, Visible = false }, //and if keep it more than zero since WPP cannot be started in WAL
                new DebugRegValue(string.Empty, AutologgingKey, "FileName", RegValueKind.String, SystemView.Default, null)
                    {
                        InterpretIfMissingValue = 0,
                        DefaultDebugEnabledValue = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl\\" + EPMP.CurrentProductSettings.Prod_ShortName) + "\\NIS_WAL_TraceSession_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".etl",
                        Visible = false
                    },
                new DebugRegValue(string.Empty, AutologgingKey, "MaxFileSize", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 250, Visible = false }, ///max 250MB pre-reserved file size
                new DebugRegValue(string.Empty, AutologgingKey, "LogFileMode", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 2, Visible = false },    ///EVENT_TRACE_FILE_MODE_SEQUENTIAL
            };
            // Reads the level from Controls[0], so the option model has to be added first in the
            // list above.
            int traceLevel = Convert.ToInt32(SelectedOption.LogTraceLevel);
            // Providers come after the nine fixed controls, so FileName stays at index 7.
            foreach (Provider provider in new SelsarexWppLogger(EPMP.CurrentProductSettings.Prod_ShortName, WinApi.EventTracing.TraceLevel.INFORMATION).ProviderList)  ///syncro with the plus 4 below
                Controls.Add(new AutoLogProvider(SessionName, provider.guid, traceLevel, true)); ///has RequiresReboot so no further control value for multiple provider is needed
        }

        /// <summary>
        /// Copy constructors.
        /// </summary>
        public SelsarexWPPModel(SelsarexWPPModel that) : base(that)
        {
        }
        #endregion

        #region Model

        internal const string AutologgingKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\SymDiag-NIS";
        internal const string SessionName = "SymDiag-NIS";

        /// <summary>
        /// Get the value of the selected debug level.
        /// </summary>
        public SelsarexWPPOptionModel SelectedOption
        {
            get
            {
                // Depends on the option model being the first control.
                return Controls[0] as SelsarexWPPOptionModel;
            }
        }

        /// <summary>
        /// get the collection filename location
        /// </summary>
        public DebugRegValue FileName
        {
            get
            {
                // Index 7 is the FileName entry: option, Start, Guid, Status, BufferSize,
                // MaximumBuffers, MinimumBuffers, FileName.
                return Controls[7] as DebugRegValue;
            }
        }

        public override bool RequiresReboot
        {
            get
            {
                // Only the Windows autologger route needs a reboot, because that session starts at
                // boot.
                return (SelectedOption.Action == WPPLogType.WinAutoLogger);
            }
        }
        #endregion

        #region StateManager

        public override void SaveValues(Dictionary<string, object> value_list)
        {
            value_list["WPP"] = SelectedOption.Value;            
            value_list["WPPAction"] = SelectedOption.Action;
            value_list["WPPLogTraceLevel"] = SelectedOption.LogTraceLevel;
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
            SelectedOption.LoadValue(value_list, "WPP");
            // Throws if "WPPAction" is missing or not a WPPLogType name.
            SelectedOption.Action = (WPPLogType)Enum.Parse(typeof(WPPLogType), value_list["WPPAction"].ToString());
            SelectedOption.LogTraceLevel = (SelsarexWPPOptionModel.EPMPWPPTracingLevel)Enum.Parse(typeof(SelsarexWPPOptionModel.EPMPWPPTracingLevel), value_list["WPPLogTraceLevel"].ToString());
            // After a load, registry values are cleared and providers disabled, so the restored
            // state comes only from the option model.
            foreach (DebugOption item in Controls)
            {
                if (item is DebugRegValue)
                {
                    (item as DebugRegValue).Value = null;
                }
                if (item is AutoLogProvider)
                {
                    (item as AutoLogProvider).DisableTracing();
                }
            }
        }
        #endregion

        #region DebugModel Members

        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            get
            {
                return SelectedOption.DebugActionsOn;
            }
            set { }
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        {
            get
            {
                List<IDebugActionItem> actions = new List<IDebugActionItem>();
                // The autologger session is stopped by name and the current FileName is added so
                // the trace file can be collected.
                if (SelectedOption.Action == WPPLogType.WinAutoLogger)
                {
                    StopAutoLogging stopAutoLogging = new StopAutoLogging(EPMP.CurrentProductSettings.Prod_ShortName, SessionName);
                    if (stopAutoLogging.FilePaths != null)
                         stopAutoLogging.FilePaths.Add(FileName.DisplayStringValue);
                    actions.Add(stopAutoLogging);
                    return actions;
                }
                return SelectedOption.DebugActionsOff;
            }
        }
        
         ///Selsarex specific: Turns on stream exporter and change its provider tracelevel
        public override void PreCommit()
        {
            // Only the autologger route sets provider levels; other choices leave them as they
            // are.
            if (SelectedOption.Action == WPPLogType.WinAutoLogger)  ///WAL enabled
            {
                ///if WAL Enabled then set each provider's trace level as WAL's  - plus 4 which fits to TraceLevel INFORMATION (4) in constructor
                foreach (DebugOption item in Controls)
                {
                    if (item is AutoLogProvider)
                        (item as AutoLogProvider).EnableTracing((int)SelectedOption.LogTraceLevel + 4);  
                } 
            }
            // Provider levels must be set before the base pre-commit uses them.
            base.PreCommit();
        }
        #endregion
    } /// SelsarexWPPModel
}
