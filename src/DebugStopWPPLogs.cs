/*
 * A debug action with no reboot and no confirmation that stops the "symdiag-sep" event trace
 * session by running logman.exe through the external command framework. Its Name is the product
 * string given to the constructor, and its status text is a resource key chosen from the run
 * status.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.IO;
using System;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Command to stop trace sessions being written to the WPP.txt file.
    /// </summary>
    public class DebugStopWPPLogs : DebugActionItem
    {
        public List<string> FilePaths { get; set; }

        public DebugStopWPPLogs(string product) : base(DebugActionRebootType.None)
        {
            _product = product;
            FilePaths = new List<string>();
        }

        public override bool ConfirmationRequired
        {
            get { return false; }
        }

        private static int serial;
        private static int NextSerial()
        {
            return ++serial;
        }

        public override string Name
        {
            get { return _product; }
        }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.NotStarted:
                        // Each status maps to a resource key rather than display text; any status
                        // other than not started, running or OK, including failures, uses the
                        // stop-failed key.
                        return "DebugLogmanStopAction_LT";
                    case SdCmdTbl.Status.Running:
                        return "DebugLogmanStoppingAction_LT";
                    case SdCmdTbl.Status.OK:
                        return "DebugLogmanStoppedAction_LT";
                    default:
                        return "DebugLogmanStopFailedAction_LT";
                }
            }
        }

        /// <summary>
        /// Default string.
        /// </summary>
        private string _product = "";

        /// <summary>
        /// Performs the logging process
        /// </summary>
        /// <param name="bw">script background worker</param>
        /// <returns></returns>
        protected override SdCmdTbl.Status OnTakeAction(ScriptBackgroundWorker bw)
        {
            try
            {
                // One external command is queued and run at once; its status becomes the action's
                // result.
                ScExternalCmds cmd = new ScExternalCmds();

                ScExternalCmd logmancmd = new ScExternalCmd();
                logmancmd.ExeName = "logman.exe";
                // Variable expansion is enabled so %windir% is resolved before logman.exe is
                // launched.
                logmancmd.ExePath = @"%windir%\system32";
                logmancmd.ExeOptions = @" -ets stop symdiag-sep";
                logmancmd.ExpandBy = ExpandBy.Variables | ExpandBy.WindowsVar;
                cmd.Commands.Add(logmancmd);
                cmd.DirectCmd(new ObjectName(), null);
                return cmd.CmdStatus;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            // Reached only when building or running the command threw, so any exception ends as
            // LabelFailed.
            return SdCmdTbl.Status.LabelFailed;
        }

        internal ScLogmanCmdItem StopCmd(string CollectorName, string cmdName)
        {
            // Builds a logman stop item that targets the named collector through ETS with a file
            // destination; it is returned, not run.
            ScLogmanCmdItem c = new ScLogmanCmdItem();
            c.Name = cmdName;
            c.LogManCommand = ScLogmanCmdItem.LogManCommands.Stop;
            c.FileDestination = ScExternalCmd.CollectionDestType.File;
            c.CollectorName = CollectorName;
            c.SendToETS = true;
            return c;
        }
    }
}
