/*
 * Drives the EPMP product's debug model through its WPP tracing routes and checks what each route
 * changes on the test machine. Each test starts from Machine.Epmp, which rebuilds the registry
 * from .reg text, clears cached product settings and runs OnInit. The test then picks a route and
 * a level, commits, and inspects registry values, running trace sessions, written trace files or
 * database rows. The WinAPI route acts through DebugActionsOn and DebugActionsOff, while the
 * autologger route writes registry keys at commit and asks for a reboot. Turning tracing off is
 * SetDisabledValue followed by Commit(true).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    /// <summary>
    /// Turning the product's WPP logging on and off, as the advanced debug options page does.
    /// </summary>
    public class DebugTests
    {
        /// <summary>
        /// Registry key of the autologger session; the Start, BufferSize and FileName values are
        /// read straight from it.
        /// </summary>
        private const string Autologger = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\SymDiag-NIS";
        /// <summary>
        /// One provider subkey under the autologger session, used as a sample whose Enabled and
        /// EnableLevel values show what the commit wrote for the providers.
        /// </summary>
        private const string FirstProvider = Autologger + @"\{26739461-97CC-497A-9BAC-EAA8501DFE81}";

        /// <summary>
        /// The product's debug settings with the route and level chosen, turned on and committed.
        /// </summary>
        private static NISDebugModel TurnOn(EPMP product, WPPLogType route, SelsarexWPPOptionModel.EPMPWPPTracingLevel level)
        {
            // Runs the same steps as the advanced options page, in the same order: set the route
            // and level on the selected option, mark it enabled, PreCommit, then Commit(false).
            // The cast relies on EPMP handing back a NISDebugModel.
            NISDebugModel model = (NISDebugModel)product.CurrentDebugSettings;
            model.WppModel.SelectedOption.Action = route;
            model.WppModel.SelectedOption.LogTraceLevel = level;
            model.SetDefaultEnabledValue();
            model.PreCommit();
            model.Commit(false);
            return model;
        }

        /// <summary>
        /// Runs the actions in collection order, each with a new worker of its own.
        /// </summary>
        private static void Take(ICollection<IDebugActionItem> actions)
        {
            foreach (IDebugActionItem action in actions)
                action.TakeAction(new ScriptBackgroundWorker());
        }

        [Fact]
        public void WinApiStartsAndStopsTheProductsLogger()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));
            NISDebugModel model = TurnOn(product, WPPLogType.WinAPI, SelsarexWPPOptionModel.EPMPWPPTracingLevel.Verbose);
            // Taken before turning off because the model's DebugActionsOff is null after the
            // disabling commit, so the stop actions can only be captured here.
            ICollection<IDebugActionItem> off = model.DebugActionsOff;
            Assert.Equal("True", model.WppModel.SelectedOption.DisplayValue);

            // Starting the session is left to the on-actions, which is why no reboot is needed for
            // this route.
            Take(model.DebugActionsOn);

            Assert.False(model.RequiresReboot);
            Assert.Contains("SymHelpSCS", WppLogger.RunningSessions);
            SelsarexWppLogger logger = new SelsarexWppLogger("SCS");
            // Picks the newest SCSTraceSession_*.etl by write time so that files from earlier runs
            // are ignored, then reads it as text. The second line holds the level, and each later
            // line holds one provider in ProviderList order.
            string[] etl = File.ReadAllLines(new DirectoryInfo(logger.OutputDirectory).GetFiles("SCSTraceSession_*.etl").OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
            // Verbose is written to the file as level 5.
            Assert.Equal("Level 5", etl[1]);
            Assert.Equal(logger.ProviderList.Select(p => "Provider " + p.guid), etl.Skip(2));
            Assert.Equal(38, logger.ProviderList.Count);

            // Disabling and then calling Commit(true) prepares the off state; the session ends
            // only once the saved off-actions run.
            model.SetDisabledValue();
            model.Commit(true);
            Take(off);
            Assert.DoesNotContain("SymHelpSCS", WppLogger.RunningSessions);
            Assert.Null(model.DebugActionsOff);

            // Reloads the machine as the other product and rebuilds the settings cache through the
            // factory. After that, the EPCloud logger gives 36 providers, two fewer than SCS.
            Machine.Load(Machine.Product(Machine.EPCloud));
            ProductSettingsFactory.GetCurrentSCProductBuildSetting();
            Assert.Equal(36, new SelsarexWppLogger("EPCloud").ProviderList.Count);
        }

        [Fact]
        public void AutologgerWritesTheProvidersAtTheLevelPlusFourAndNeedsAReboot()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));
            NISDebugModel model = TurnOn(product, WPPLogType.WinAutoLogger, SelsarexWPPOptionModel.EPMPWPPTracingLevel.Information);

            // The autologger route has no on-actions: the registry is written at commit and the
            // session starts at the next boot, hence RequiresReboot.
            Assert.Null(model.DebugActionsOn);
            Assert.True(model.RequiresReboot);
            Assert.Equal("1", Machine.Reg(Autologger, "Start"));
            Assert.Equal("128", Machine.Reg(Autologger, "BufferSize"));
            Assert.Equal("1", Machine.Reg(FirstProvider, "Enabled"));
            // The Information level is written to the provider key as EnableLevel 4.
            Assert.Equal("4", Machine.Reg(FirstProvider, "EnableLevel"));

            // The single off-action stops the autologger and carries the trace file path taken
            // from the session's FileName value.
            StopAutoLogging stop = Assert.IsType<StopAutoLogging>(model.DebugActionsOff.Single());
            Assert.Equal(new[] { Machine.Reg(Autologger, "FileName") }, stop.FilePaths);

            model.SetDisabledValue();
            model.Commit(true);
            // Commit(true) after disabling sets Start and the provider's Enabled value back to 0.
            Assert.Equal("0", Machine.Reg(Autologger, "Start"));
            Assert.Equal("0", Machine.Reg(FirstProvider, "Enabled"));
        }

        [Fact]
        public void SavedSettingsComeBackAsSaved()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));
            NISDebugModel model = TurnOn(product, WPPLogType.WinAutoLogger, SelsarexWPPOptionModel.EPMPWPPTracingLevel.Verbose);
            // Snapshots the enabled state and then the disabled state into separate dictionaries.
            Dictionary<string, object> on = new Dictionary<string, object>();
            model.SaveValues(on);
            model.SetDisabledValue();
            Dictionary<string, object> off = new Dictionary<string, object>();
            model.SaveValues(off);

            NISDebugModel loaded = (NISDebugModel)product.CurrentDebugSettings;
            loaded.LoadValues(on);
            // The option is read once and checked again after the second load, so the test holds
            // only if LoadValues changes this same option object.
            SelsarexWPPOptionModel option = loaded.WppModel.SelectedOption;
            Assert.Equal(WPPLogType.WinAutoLogger, option.Action);
            Assert.Equal(SelsarexWPPOptionModel.EPMPWPPTracingLevel.Verbose, option.LogTraceLevel);
            Assert.True(option.IsDefaultEnabled);

            loaded.LoadValues(off);
            Assert.True(option.IsDebugDisabled);
        }

        [Fact]
        public void TheAdvancedOptionsPageChoiceReachesTheCommit()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));
            // SBE builds the same page type.
            Assert.IsType<EPMPAdvDebugOptsVM>(new SBE().CreateAdvancedDebugOptionsUi());
            EPMPAdvDebugOptsVM page = Assert.IsType<EPMPAdvDebugOptsVM>(product.CreateAdvancedDebugOptionsUi());
            page.Model = product.CurrentDebugSettings;

            // Selects index 1 in both lists. The result below needs a reboot and writes
            // EnableLevel 5, where Information gave 4.
            page.WppOption.SelectedIndex = 1;
            page.WppOption.SelectedTraceLevelIndex = 1;
            // Commits the page's choice in the same order TurnOn uses.
            page.Model.SetDefaultEnabledValue();
            page.Model.PreCommit();
            page.Model.Commit(false);

            Assert.True(page.Model.RequiresReboot);
            Assert.Equal("5", Machine.Reg(FirstProvider, "EnableLevel"));
        }

        [Fact]
        public void NisAutologgingModelWritesTheSessionAndRestoresIt()
        {
            // Only sets up the machine; the autologging model reads the system itself.
            Machine.Epmp(Machine.Product(Machine.Scs));
            string folder = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl");
            // The folder is created and then deleted so that it is surely absent, and its
            // existence later proves the commit made it. Creating it first keeps Directory.Delete
            // from throwing on a missing folder.
            Directory.CreateDirectory(folder);
            Directory.Delete(folder, true);
            NISAutologgingModel model = new NISAutologgingModel();
            model.ReadFromSystem();

            model.SetDefaultEnabledValue();
            model.Commit(false);

            Assert.True(Directory.Exists(folder));
            Assert.Equal("1", Machine.Reg(Autologger, "Start"));
            Assert.Equal("128", Machine.Reg(Autologger, "BufferSize"));
            // The trace file is named inside that folder with a NIS_WAL_TraceSession_ prefix.
            Assert.StartsWith(folder + "\\NIS_WAL_TraceSession_", Machine.Reg(Autologger, "FileName"));
            Assert.Equal("1", Machine.Reg(FirstProvider, "Enabled"));

            // Commit(true) with no disable call still resets BufferSize and the provider's Enabled
            // value to 0.
            model.Commit(true);
            Assert.Equal("0", Machine.Reg(Autologger, "BufferSize"));
            Assert.Equal("0", Machine.Reg(FirstProvider, "Enabled"));
        }

        [Fact]
        public void DebugStopWppLogsRunsLogmanAndPassesItsStatusOn()
        {
            // Walks up the parent directories from the test output directory until one of them
            // holds stubs\windows.
            string stubs = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "windows")))
                stubs = Path.GetDirectoryName(stubs);
            // The stop action finds logman under windir. The stub folder lets the run succeed, and
            // pointing windir at a folder that doesn't exist later makes it fail.
            Environment.SetEnvironmentVariable("windir", Path.Combine(stubs, "stubs", "windows"));
            DebugStopWPPLogs stop = new DebugStopWPPLogs("SCS");
            // The status text before any run.
            Assert.Equal("DebugLogmanStopAction_LT", stop.StatusText);

            stop.TakeAction(new ScriptBackgroundWorker());

            Assert.Equal(SdCmdTbl.Status.OK, stop.RunStatus);
            Assert.Equal("DebugLogmanStoppedAction_LT", stop.StatusText);
            // The run logs the external command, its arguments and a status message as the last
            // database row.
            Assert.Equal(("ScExternalCmd", "logman.exe -ets stop symdiag-sep", "Stopping trace session symdiag-sep."), App.Current.Sdb.OpenDb().Rows.Last());

            Environment.SetEnvironmentVariable("windir", Path.Combine(stubs, "no-windows"));
            stop.TakeAction(new ScriptBackgroundWorker());
            Assert.Equal(SdCmdTbl.Status.LabelFailed, stop.RunStatus);
            Assert.Equal("DebugLogmanStopFailedAction_LT", stop.StatusText);
        }
    }
}
