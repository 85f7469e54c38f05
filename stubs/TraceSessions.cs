// Stand-in for the diagnostic host's trace sessions: a table of the sessions running in the
// process, loggers that write their .etl file, the actions that start and stop them, and the
// autologger settings that start a session at boot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework.WinApi.EventTracing
{
    /// <summary>
    /// The ETW levels, with the names Information and Verbose for 4 and 5.
    /// </summary>
    public enum TraceLevel
    {
        NONE = 0,
        CRITICAL = 1,
        ERROR = 2,
        WARNING = 3,
        INFORMATION = 4,
        VERBOSE = 5,
        Information = 4,
        Verbose = 5
    }

    /// <summary>
    /// A trace session that writes the events of its providers to an .etl file.
    /// </summary>
    public abstract class WppLogger
    {
        /// <summary>
        /// The ids of the sessions running in this process.
        /// </summary>
        public static readonly HashSet<string> RunningSessions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected string base_filename;
        protected int total_drive_space_mb;

        public TraceLevel LogTraceLevel { get; set; }
        public abstract string ProductShortName { get; }
        public abstract string SessionId { get; }
        public abstract string OutputDirectory { get; }
        public abstract List<Provider> ProviderList { get; }

        /// <summary>
        /// Creates the .etl file with the session id, level and provider GUIDs in it, and marks
        /// the session as running.
        /// </summary>
        public void Start()
        {
            string fileName = Path.Combine(OutputDirectory, base_filename + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".etl");
            List<string> lines = new List<string>() { "Session " + SessionId, "Level " + (int)LogTraceLevel };
            lines.AddRange(ProviderList.Select(p => "Provider " + p.guid));
            File.WriteAllLines(fileName, lines);
            RunningSessions.Add(SessionId);
        }

        public void Stop()
        {
            RunningSessions.Remove(SessionId);
        }
    }

    /// <summary>
    /// Holds a value that several actions share.
    /// </summary>
    public class Wrapper<T>
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// Makes a logger, keeps it in the wrapper and starts it.
    /// </summary>
    public class DebugEnableWppAction : DebugActionItem
    {
        private readonly Wrapper<WppLogger> _Wrapper;
        private readonly Func<WppLogger> _Factory;

        public DebugEnableWppAction(Wrapper<WppLogger> wrapper, Func<WppLogger> factory, string product)
            : base(DebugActionRebootType.None)
        {
            _Wrapper = wrapper;
            _Factory = factory;
            Name = product;
        }

        protected override SdCmdTbl.Status OnTakeAction(ScriptBackgroundWorker bw)
        {
            _Wrapper.Value = _Factory();
            _Wrapper.Value.Start();
            return SdCmdTbl.Status.OK;
        }
    }

    /// <summary>
    /// Stops the logger kept in the wrapper.
    /// </summary>
    public class DebugDisableWppAction : DebugActionItem
    {
        private readonly Wrapper<WppLogger> _Wrapper;

        public DebugDisableWppAction(Wrapper<WppLogger> wrapper, string product)
            : base(DebugActionRebootType.None)
        {
            _Wrapper = wrapper;
            Name = product;
        }

        protected override SdCmdTbl.Status OnTakeAction(ScriptBackgroundWorker bw)
        {
            if (_Wrapper.Value == null)
                return SdCmdTbl.Status.Warning;
            _Wrapper.Value.Stop();
            return SdCmdTbl.Status.OK;
        }
    }
}

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>
    /// A trace provider, by its GUID.
    /// </summary>
    public class Provider
    {
        public string guid;

        public Provider(string guid)
        {
            this.guid = guid;
        }
    }

    /// <summary>
    /// A provider of an autologger session: the {guid} subkey of the session's key, whose Enabled
    /// and EnableLevel values turn it on at boot. Value is the level, or null when it is off.
    /// </summary>
    public class AutoLogProvider : DebugOption
    {
        private const string AutologgerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\";

        private readonly string _Key;
        private readonly bool _RequiresReboot;

        public AutoLogProvider(string sessionName, string guid, int level, bool requiresReboot)
        {
            _Key = AutologgerKey + sessionName + "\\{" + guid + "}";
            _RequiresReboot = requiresReboot;
            DefaultDebugEnabledValue = level;
        }

        public override bool RequiresReboot
        {
            get { return _RequiresReboot; }
        }

        public void EnableTracing(int level)
        {
            Value = level;
        }

        public void DisableTracing()
        {
            Value = null;
        }

        public override void ReadFromSystem()
        {
            RegKey key = RegKey.Open(_Key, SystemView.Default);
            Value = key != null && key.GetStringValue("Enabled", "0") == "1" ? (object)Convert.ToInt32(key.GetStringValue("EnableLevel", "0")) : null;
            InitialDisabledValue = Value;
        }

        public override void Commit()
        {
            RegKey key = RegKey.Create(_Key, SystemView.Default);
            key.SetValue("Enabled", RegValueKind.DWord, Value == null ? 0 : 1);
            if (Value != null)
                key.SetValue("EnableLevel", RegValueKind.DWord, Value);
        }
    }

    /// <summary>
    /// Stops an autologger session by name; FilePaths lists the files to collect from it.
    /// </summary>
    public class StopAutoLogging : DebugActionItem
    {
        private readonly string _SessionName;

        public StopAutoLogging(string product, string sessionName)
            : base(DebugActionRebootType.None)
        {
            Name = product;
            _SessionName = sessionName;
            FilePaths = new List<string>();
        }

        public List<string> FilePaths { get; private set; }

        /// <summary>
        /// OK when the session was running, Warning when there was none to stop.
        /// </summary>
        protected override SdCmdTbl.Status OnTakeAction(ScriptBackgroundWorker bw)
        {
            return WppLogger.RunningSessions.Remove(_SessionName) ? SdCmdTbl.Status.OK : SdCmdTbl.Status.Warning;
        }
    }
}
