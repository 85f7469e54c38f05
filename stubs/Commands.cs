// Stand-in for the diagnostic host's commands: the collectors that a product's command list
// names, external programs run with their output kept in the database, and the services read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A command of a product's command list. The host creates it by its type name, sets its Db,
    /// Source and ForProduct and calls Run.
    /// </summary>
    public abstract class Collector
    {
        public Db Db { get; set; }
        public ObjectName Source { get; set; }
        public string ForProduct { get; set; }
        public string Name { get; set; }

        public abstract string ProgressOperation { get; }

        public abstract SdCmdTbl.Status Run();

        protected void Log(CmdLogEntry entry)
        {
            entry.Write(Db);
        }
    }

    /// <summary>
    /// A command that formats what it reads into database records.
    /// </summary>
    public abstract class DataFormatter : Collector
    {
    }

    [Flags]
    public enum ExpandBy
    {
        None = 0,
        Variables = 1,
        WindowsVar = 2
    }

    /// <summary>
    /// An external program to run.
    /// </summary>
    public class ScExternalCmd
    {
        public enum CollectionDestType
        {
            File
        }

        public string ExeName { get; set; }
        public string ExePath { get; set; }
        public string ExeOptions { get; set; }
        public ExpandBy ExpandBy { get; set; }
    }

    /// <summary>
    /// Runs external programs; their output goes to the Db given, or to the tool's own database.
    /// </summary>
    public class ScExternalCmds
    {
        public List<ScExternalCmd> Commands { get; } = new List<ScExternalCmd>();
        public SdCmdTbl.Status CmdStatus { get; private set; }

        public void DirectCmd(ObjectName source, Db db)
        {
            db = db ?? App.Current.Sdb.OpenDb();
            CmdStatus = SdCmdTbl.Status.OK;
            foreach (ScExternalCmd cmd in Commands)
            {
                string dir = cmd.ExpandBy == ExpandBy.None ? cmd.ExePath : Environment.ExpandEnvironmentVariables(cmd.ExePath);
                string exe = Path.Combine(dir, cmd.ExeName).Replace('\\', Path.DirectorySeparatorChar);
                ProcessStartInfo info = new ProcessStartInfo(exe, cmd.ExeOptions.Trim()) { RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    db.Write("ScExternalCmd", cmd.ExeName + " " + cmd.ExeOptions.Trim(), output.Trim());
                    if (process.ExitCode != 0)
                        CmdStatus = SdCmdTbl.Status.ScriptFailed;
                }
            }
        }
    }

    /// <summary>
    /// A logman command.
    /// </summary>
    public class ScLogmanCmdItem
    {
        public enum LogManCommands
        {
            Stop
        }

        public string Name { get; set; }
        public LogManCommands LogManCommand { get; set; }
        public ScExternalCmd.CollectionDestType FileDestination { get; set; }
        public string CollectorName { get; set; }
        public bool SendToETS { get; set; }
    }
}

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A Windows service, by name.
    /// </summary>
    public class ScService
    {
        public ScService(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Reads services from the registry into the Db given, or into the tool's own database.
    /// </summary>
    public class ScServices
    {
        private readonly List<ScService> _Services;

        public ScServices(List<ScService> services)
        {
            _Services = services;
        }

        /// <summary>
        /// Writes a row for each service: the values of its key, or that it is not installed.
        /// </summary>
        public void DirectCmd(ObjectName source, string name, Db db)
        {
            db = db ?? App.Current.Sdb.OpenDb();
            foreach (ScService service in _Services)
            {
                RegKey key = RegKey.Open(@"HKLM\SYSTEM\CurrentControlSet\Services\" + service.Name, SystemView.Native);
                string text = key == null ? "not installed" : string.Join("; ", key.Values.Select(v => v.Name + "=" + v.StringValue));
                db.Write(name, service.Name, text);
            }
        }
    }
}
