/*
 * Describes the registry settings of a Windows autologger session under the SymDiag-NIS key as a
 * list of debug options, followed by one AutoLogProvider for each provider of the product's WPP
 * logger. Commit either resets every option to its disabled value or first creates the
 * %TEMP%\symdiag_etl folder that the default log file path points into, then hands the writing to
 * the base class. No values are saved or loaded through the state dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Manages the Windows autologger session settings for NIS trace collection.
    /// </summary>
    public class NISAutologgingModel : DebugSubmodel
    {
        /// <summary>
        /// The autologger key and session name must name the same session, because the providers
        /// below are registered under SessionName while the settings are written under this key.
        /// </summary>
        internal const string AutologgingKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\SymDiag-NIS";
        internal const string SessionName = "SymDiag-NIS";

        private int _TraceLevel;

        /// <summary>
        /// Trace level given to each autologger provider.
        /// </summary>
        public int TraceLevel
        {
            get { return _TraceLevel; }
            set { _TraceLevel = value; }
        }

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NISAutologgingModel()
        {
            // Each option reads as InterpretIfMissingValue when the registry value is absent and
            // writes DefaultDebugEnabledValue when debugging is enabled; only Start stays visible.
            Controls = new List<DebugOption>()
            {
                new DebugRegValue("", AutologgingKey, "Start", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 1 },
                new DebugRegValue("", AutologgingKey, "Guid", RegValueKind.String, SystemView.Default, null)
                    { InterpretIfMissingValue = string.Empty, DefaultDebugEnabledValue = "{" + System.Guid.NewGuid().ToString() + "}", Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "Status", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 0, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "BufferSize", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 128, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "MaximumBuffers", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 30, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "MinimumBuffers", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 10, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "FileName", RegValueKind.String, SystemView.Default, null)
                    {
                        InterpretIfMissingValue = 0,
                        DefaultDebugEnabledValue = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl") + "\\NIS_WAL_TraceSession_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".etl",
                        Visible = false
                    },
                new DebugRegValue(string.Empty, AutologgingKey, "MaxFileSize", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 250, Visible = false },
                new DebugRegValue(string.Empty, AutologgingKey, "LogFileMode", RegValueKind.DWord, SystemView.Default, null)
                    { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 2, Visible = false },
            };
            // Each provider gets TraceLevel as it stands during construction, which is still the
            // field's default of 0.
            foreach (Provider provider in new SelsarexWppLogger(EPMP.CurrentProductSettings.Prod_ShortName, WinApi.EventTracing.TraceLevel.INFORMATION).ProviderList)
                Controls.Add(new AutoLogProvider(SessionName, provider.guid, TraceLevel, false));
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public NISAutologgingModel(NISAutologgingModel that) : base(that)
        {
        }
        #endregion

        public NISAutologgingModel Clone()
        {
            return new NISAutologgingModel(this);
        }

        public override void PreCommit()
        {
            base.PreCommit();
        }

        public override void Commit(bool restoring)
        {
            if (restoring)
            {
                // Restoring sets every option to its disabled value before the base commit writes
                // them.
                Controls.ForEach(c => c.SetDisabledValue());
            }
            else
            {
                // The folder must exist before the session writes to the default FileName path;
                // CreateDirectory does nothing if it is already there.
                Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl"));
            }
            base.Commit(restoring);
        }

        /// <summary>
        /// The state dictionaries are left untouched, so nothing from this model is saved or
        /// restored through them.
        /// </summary>
        public override void SaveValues(Dictionary<string, object> value_list)
        {
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
        }
    }
}
