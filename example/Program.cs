/*
 * Runs the EPMP plug-in against a machine described by a .reg file and prints what it produces.
 * Main imports the .reg text, creates every concrete ProductWrite type in the EPMP assembly with a
 * Db of its own, and calls OnInit on each. It then branches on args[1]. "collect" gathers each
 * product, runs the commands its XML command lists name, and prints the rows. "debug" drives the
 * advanced debug options page through turning logging on and then off. "fix" looks up fix handlers
 * by id. The exit code is 0 on success and 2 on a usage error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Example
{
    /// <summary>
    /// Does the diagnostic host's part for EPMP.dll on the machine that a .reg file describes:
    /// creates the products, collects them, runs their commands, turns debug logging on and off,
    /// and looks up fixes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Fail prints this text when it is called without a message.
        /// </summary>
        private const string Usage = "usage: example <machine.reg> collect | debug <WinAPI|WinAutoLogger> <Information|Verbose> | fix <id>...";
        /// <summary>
        /// Set at the start of Main; Show lists only .etl files written at or after this moment.
        /// </summary>
        private static DateTime Started;

        private static int Main(string[] args)
        {
            Started = DateTime.Now;
            // At least a machine file and a verb are needed, and the file must exist; otherwise
            // Main returns 2.
            if (args.Length < 2 || !File.Exists(args[0]))
                return Fail();
            RegKey.Import(File.ReadAllText(args[0]));
            // If TEMP is unset, it is set to Path.GetTempPath, so reading TEMP gives a folder
            // instead of null.
            if (Environment.GetEnvironmentVariable("TEMP") == null)
                Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());

            // The host creates every product of the plug-in, each with a Db of its own.
            Assembly epmp = typeof(EPMP).Assembly;
            // Activator.CreateInstance needs a public parameterless constructor on each matching
            // type, or it throws.
            List<ProductWrite> products = epmp.GetTypes()
                .Where(t => typeof(ProductWrite).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (ProductWrite)Activator.CreateInstance(t)).ToList();
            foreach (ProductWrite product in products)
            {
                // Db is set before OnInit, following the order the ProductWrite base documents.
                product.Db = new Db();
                product.OnInit();
            }

            // Gives -1 unless there are exactly four arguments and args[2] matches an enum name
            // exactly. The match is case-sensitive, so "winapi" gives -1 and Main falls through to
            // the usage error.
            int route = args.Length == 4 ? Array.IndexOf(Enum.GetNames(typeof(WPPLogType)), args[2]) : -1;
            int level = args.Length == 4 ? Array.IndexOf(Enum.GetNames(typeof(SelsarexWPPOptionModel.EPMPWPPTracingLevel)), args[3]) : -1;
            // "collect" takes no further arguments. "fix" uses First, which throws
            // InvalidOperationException when no product implements IAutofixProductPlugin.
            if (args[1] == "collect" && args.Length == 2)
                Collect(epmp, products);
            else if (args[1] == "debug" && route >= 0 && level >= 0)
            {
                // The host offers the advanced debug options page only for a product that has one.
                ProductWrite product = products.FirstOrDefault(p => p.HasAdvancedDebugOptions);
                if (product == null)
                    return Fail("no product on this machine has advanced debug options");
                Debug(product, route, level);
            }
            else if (args[1] == "fix" && args.Length > 2)
                Fix(products.OfType<IAutofixProductPlugin>().First(), args.Skip(2));
            else
                return Fail();
            return 0;
        }

        private static int Fail(string message = Usage)
        {
            Console.Error.WriteLine(message);
            return 2;
        }

        #region " collect "

        /// <summary>
        /// CollectProduct runs on every product before any command list is read or any row is
        /// printed.
        /// </summary>
        private static void Collect(Assembly epmp, List<ProductWrite> products)
        {
            products.ForEach(p => p.CollectProduct());
            foreach (ProductWrite product in products)
            {
                Console.WriteLine($"== {product.Name} ({product.ShortName})");
                // The commands of the product's command lists, created by type name.
                foreach (string xml in product.ProductFileXml)
                {
                    // Command list paths are resolved against the tool's folder. GetType with true
                    // throws if the Type attribute names no type in the EPMP assembly.
                    foreach (XElement command in XDocument.Load(Path.Combine(App.Current.ExecutionDir, xml)).Root.Elements("Command"))
                    {
                        // The named type must derive from Collector, or this cast throws
                        // InvalidCastException.
                        Collector collector = (Collector)Activator.CreateInstance(epmp.GetType(command.Attribute("Type").Value, true));
                        // The collector writes into the product's own Db, so its rows appear in
                        // that product's listing below.
                        collector.Db = product.Db;
                        collector.Source = product.Source;
                        collector.ForProduct = product.ShortName;
                        Console.WriteLine($"command {collector.GetType().Name}: {collector.Run()}");
                    }
                }
                Console.WriteLine($"Version {product.Version}, Status {product.Status}, VersionStatus {product.VersionStatus}, IsDisplayed {product.IsDisplayed}, RId {product.RId}");
                PrintRows(product.Db);
            }
            Console.WriteLine("== the tool's database");
            PrintRows(App.Current.Sdb.OpenDb());
        }

        /// <summary>
        /// Prints rows in the order they were written.
        /// </summary>
        private static void PrintRows(Db db)
        {
            foreach ((string table, string name, string value) in db.Rows)
                Console.WriteLine($"  {table} | {name} | {value}");
        }

        #endregion

        #region " debug "

        /// <summary>
        /// Does what the advanced debug options page does: picks the route and level through the
        /// view model, turns debug logging on, then off.
        /// </summary>
        private static void Debug(ProductWrite product, int route, int level)
        {
            // Throws InvalidCastException if the product's page is of another type.
            EPMPAdvDebugOptsVM page = (EPMPAdvDebugOptsVM)product.CreateAdvancedDebugOptionsUi();
            // Model must be set first, because WppOption reads through it; if Model is not a
            // SelsarexDebugModel, WppOption is null and the next line throws.
            page.Model = product.CurrentDebugSettings;
            page.WppOption.SelectedIndex = route;
            page.WppOption.SelectedTraceLevelIndex = level;
            DebugModel model = page.Model;

            Console.WriteLine($"== {product.Name}: debug on");
            // Turning logging on follows this order: set each option to its enabled value, call
            // PreCommit, then Commit with restoring false.
            model.SetDefaultEnabledValue();
            model.PreCommit();
            model.Commit(false);
            TakeActions(model.DebugActionsOn);
            Show(product, model);

            Console.WriteLine($"== {product.Name}: debug off");
            // The off actions are read while the model still holds the on values, before it is set
            // back and committed with restoring true.
            ICollection<IDebugActionItem> off = model.DebugActionsOff;
            model.SetDisabledValue();
            model.Commit(true);
            TakeActions(off);
            Show(product, model);
            // A null action list prints nothing; each StopAutoLogging action reports the files it
            // left.
            foreach (StopAutoLogging stop in (off ?? new List<IDebugActionItem>()).OfType<StopAutoLogging>())
                Console.WriteLine($"files to collect: {string.Join(", ", stop.FilePaths)}");
        }

        private static void TakeActions(ICollection<IDebugActionItem> actions)
        {
            // A null collection counts as empty; each action gets a fresh worker and is reported
            // with its resulting status.
            foreach (IDebugActionItem action in actions ?? new List<IDebugActionItem>())
            {
                action.TakeAction(new ScriptBackgroundWorker());
                Console.WriteLine($"action {action.GetType().Name} {action.Name}: {action.StatusText} ({action.RunStatus})");
            }
        }

        private static void Show(ProductWrite product, DebugModel model)
        {
            Console.WriteLine($"RequiresReboot {model.RequiresReboot}");
            // Only .etl files from this run are dumped, so files from earlier runs in the same
            // folder are skipped.
            string etlDir = new SelsarexWppLogger(EPMP.CurrentProductSettings.Prod_ShortName).OutputDirectory;
            foreach (string etl in Directory.GetFiles(etlDir, "*.etl").Where(f => File.GetLastWriteTime(f) >= Started))
                Console.WriteLine($"{etl}:\n  {string.Join("\n  ", File.ReadAllLines(etl))}");

            // Round trip: the values are saved from this model, loaded into a freshly obtained
            // settings object, and its selected WPP option is printed, which shows what a reload
            // would restore.
            Dictionary<string, object> values = new Dictionary<string, object>();
            model.SaveValues(values);
            Console.WriteLine($"saved: {string.Join(", ", values.Select(v => v.Key + "=" + (v.Value ?? "null")))}");
            SelsarexDebugModel fresh = (SelsarexDebugModel)product.CurrentDebugSettings;
            fresh.LoadValues(values);
            SelsarexWPPOptionModel option = fresh.WppModel.SelectedOption;
            Console.WriteLine($"loaded: {option.Action} {option.LogTraceLevel} {(option.IsDefaultEnabled ? "on" : "off")}");
            // Prints the Autologger key as .reg text after the commit.
            Console.Write(RegKey.Export(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger"));
        }

        #endregion

        #region " fix "

        private static void Fix(IAutofixProductPlugin plugin, IEnumerable<string> ids)
        {
            foreach (string id in ids)
            {
                IAutofixHandler fix = plugin.LookupFix(id);
                // A null lookup prints "no fix"; otherwise the handler's full type name is
                // printed.
                Console.WriteLine($"{id}: {(fix == null ? "no fix" : fix.GetType().FullName)}");
            }
        }

        #endregion
    }
}
