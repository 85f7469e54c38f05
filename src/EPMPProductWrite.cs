/*
 * Provides the shared base for the endpoint product writers: a fixed brand, the executing
 * assembly, a lazily cached OS record, registry and directory helpers, and the step that maps the
 * product's folders. CollectProductInfo passes the writer itself to SelsarexPaths. SelsarexPaths
 * calls back through ISelsarexProductWrite for MapDir and Db, and the silo GUID is then recorded
 * as a product variable. Nothing is mapped or written while Version is empty, so Version must be
 * set before CollectProductInfo runs.
 */
using System;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Base class for the endpoint product writers. It also acts as the ISelsarexProductWrite that
    /// SelsarexPaths uses to map folders.
    /// </summary>
    public abstract class EPMPProductWrite : ProductWrite, ISelsarexProductWrite
    {
        /// <summary>
        /// Variable name under which CollectProductInfo stores the silo GUID, filed under the
        /// writer's ShortName.
        /// </summary>
        internal const string SiloID = "SiloID";

        /// <summary>
        /// Static, so one lookup result is shared by every writer in the process; InstalledOS fills
        /// it on first use.
        /// </summary>
        protected static SdSystem _InstalledOS;
        protected string _productversion;
        protected string _silo;

        public override ProductBrand Brand
        {
            get { return ProductBrand.Enterprise; }
        }

        public override ProductType Type
        {
            // Type reports the default value and discards anything assigned to it.
            get { return default(ProductType); }
            set { }
        }

        public override bool IsDisplayed { get; set; }

        public override Assembly Assembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }

        public override ObjectName Source
        {
            // A new ObjectName is built from this writer on each read; the setter discards its
            // value.
            get { return new ObjectName(this); }
            set { }
        }

        public static SdSystem InstalledOS
        {
            get
            {
                // The database is opened only when no record is cached yet, and the lookup is
                // keyed by the execution directory. If the lookup yields null, the next read tries
                // again.
                if (_InstalledOS == null)
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        _InstalledOS = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                    }
                }
                return _InstalledOS;
            }
        }

        public override bool HasDebugLogging
        {
            get { return IsInstalled; }
        }

        public override bool HasAdvancedDebugOptions
        {
            get
            {
                // Both conditions must hold: the product is installed and the version table does
                // not mark its version NotInstalled.
                if (IsInstalled)
                    return VersionStatus != SdProdVersionTbl.VersionStatus.NotInstalled;
                return false;
            }
        }

        protected string ReadRegString(RegKey key, string valuename)
        {
            RegValue value;
            // Returns null when the value is absent or is not of the string kind.
            if (key.TryGetValue(valuename, out value) && value.Kind == RegValueKind.String)
                return value.StringValue;
            return null;
        }

        protected string ReadRegString(string keypath, string valuename, SystemView view)
        {
            try
            {
                using (RegKey key = RegKey.Open(keypath, view))
                {
                    return ReadRegString(key, valuename);
                }
            }
            catch
            {
                // Any failure while opening the key, such as a missing path, becomes null, so
                // callers only need a null check.
                return null;
            }
        }

        protected string ReadRegDir(RegKey key, string valuename)
        {
            string dir = ReadRegString(key, valuename);
            // A value naming a directory that is not on disk gives null, the same as a missing
            // value.
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                return dir;
            return null;
        }

        protected bool DirsMatch(string dir1, string dir2)
        {
            try
            {
                // Both paths are normalized first, so "C:\A\..\B" matches "C:\B". The comparison
                // is ordinal and case-sensitive, and an invalid or null path gives false.
                return Path.GetFullPath(dir1) == Path.GetFullPath(dir2);
            }
            catch
            {
                return false;
            }
        }

        protected virtual void CollectProductInfo(AlvovioSecurityProductSettings CurrentProductSettings)
        {
            try
            {
                // Mapping runs before the silo variable is written. If Map throws, the variable is
                // not written and the exception is only logged.
                if (!string.IsNullOrEmpty(Version))
                {
                    new SelsarexPaths(this, CurrentProductSettings.Prod_GUID).Map();
                    new SdProdVar(ShortName, SiloID, SdProdVarTbl.ValueType.String, CurrentProductSettings.Prod_GUID).Write(Db);
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Diagnostic, msg);
            }
        }

        /// <summary>
        /// Makes the base class's MapDir public so that SelsarexPaths can reach it through the
        /// interface.
        /// </summary>
        public void MapDir(SystemView view, string dir, string name)
        {
            base.MapDir(view, dir, name);
        }

        Db ISelsarexProductWrite.Db
        {
            // Explicit interface member that exposes the protected base Db to SelsarexPaths.
            get { return base.Db; }
        }
    }
}
