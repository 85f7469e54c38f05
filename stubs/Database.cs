// Stand-in for the diagnostic host's database: the rows (table, name, value) that one snapshot
// writes, kept in memory in the order they are written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// One snapshot's database.
    /// </summary>
    public class Db : IDisposable
    {
        public List<(string Table, string Name, string Value)> Rows { get; } = new List<(string Table, string Name, string Value)>();

        public void Write(string table, string name, string value)
        {
            Rows.Add((table, name, value));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The running diagnostic tool.
    /// </summary>
    public class App
    {
        public static App Current { get; } = new App();

        /// <summary>
        /// The folder the tool and its product plug-ins run from.
        /// </summary>
        public string ExecutionDir
        {
            get { return AppContext.BaseDirectory; }
        }

        public SystemDb Sdb { get; } = new SystemDb();

        /// <summary>
        /// The tool's own database, which holds this machine's system record.
        /// </summary>
        public class SystemDb
        {
            private Db _Db;

            public Db OpenDb()
            {
                if (_Db == null)
                {
                    _Db = new Db();
                    new Tables.SdSystem
                    {
                        Name = RuntimeInformation.OSDescription,
                        OsType = OperatingSystem.IsWindows() ? OsType.Windows : OsType.Other
                    }.Write(_Db, true);
                }
                return _Db;
            }
        }
    }

    /// <summary>
    /// Names the object that a row or a log entry comes from.
    /// </summary>
    public class ObjectName
    {
        public ObjectName()
        {
            Name = string.Empty;
        }

        public ObjectName(object owner)
        {
            Name = owner.GetType().Name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A FlowDocument page of the snapshot's report.
    /// </summary>
    public class FlowDoc
    {
        private readonly string _Name;
        private readonly string _Xaml;
        private readonly string _Product;

        public FlowDoc(string name, string xaml, ObjectName source, string product)
        {
            _Name = name;
            _Xaml = xaml;
            _Product = product;
        }

        public void Write(Db db)
        {
            db.Write("FlowDoc", _Product + "." + _Name, _Xaml);
        }
    }

    public class CmdLogEntry
    {
        private readonly string _Text;

        public CmdLogEntry(ObjectName source, Tables.SdCmdLogTbl.EntryType type, string message)
        {
            _Text = source.Name + " " + type + ": " + message;
        }

        public void Write(Db db)
        {
            db.Write("CmdLog", string.Empty, _Text);
        }
    }

    public static class SdResource
    {
        /// <summary>
        /// Reads the text of an embedded resource, or gives null when it is missing.
        /// </summary>
        public static string GetString(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// The tool's debug log, written to standard error.
    /// </summary>
    public class DebugLog
    {
        public enum EntryType
        {
            Error,
            Diagnostic
        }

        public static DebugLog Current { get; } = new DebugLog();

        public void Write(EntryType type, string message)
        {
            Console.Error.WriteLine(type + ": " + message);
        }
    }

    public static class ReportException
    {
        public enum To
        {
            All
        }

        public static void ReportTo(this Exception e, To to, Db db)
        {
            db.Write("Exception", to.ToString(), e.Message);
        }
    }
}

namespace Alvovio.Diag.Database
{
    /// <summary>
    /// Writes named variables of a command.
    /// </summary>
    public class DbVar
    {
        private readonly Db _Db;

        public DbVar(Db db)
        {
            _Db = db;
        }

        public void Set<T>(string name, T value, ObjectName source)
        {
            _Db.Write("DbVar", name, Convert.ToString(value));
        }
    }
}

namespace Alvovio.Diag.Tables
{
    public class SdCmdTbl
    {
        public enum Status
        {
            NotStarted,
            Running,
            OK,
            Success,
            Warning,
            Partial,
            Cancelled,
            ScriptFailed,
            LabelFailed
        }
    }

    public class SdCmdLogTbl
    {
        public enum EntryType
        {
            Debug
        }
    }

    public class SdProdVarTbl
    {
        public enum ValueType
        {
            String
        }
    }

    public class SdProdVersionTbl
    {
        public enum VersionStatus
        {
            NotInstalled,
            Unrecognized,
            Supported,
            ServicePackOrLater,
            Preview,
            Current
        }
    }

    public class SdProd
    {
        public enum ProductShortName
        {
            NIS
        }
    }

    /// <summary>
    /// A product version that a plug-in recognises, with its support status.
    /// </summary>
    public class SdProdVersion
    {
        public SdProdVersion(string shortName, string version, string installedAppName, SdProdVersionTbl.VersionStatus status)
        {
            ShortName = shortName;
            Version = version;
            Status = status;
        }

        public string ShortName { get; private set; }
        public string Version { get; private set; }
        public SdProdVersionTbl.VersionStatus Status { get; private set; }
    }

    /// <summary>
    /// A product variable row.
    /// </summary>
    public class SdProdVar
    {
        private readonly string _Product;
        private readonly string _Name;
        private readonly string _Value;

        public SdProdVar(string product, string name, SdProdVarTbl.ValueType type, string value)
        {
            _Product = product;
            _Name = name;
            _Value = value;
        }

        public void Write(Db db)
        {
            db.Write("SdProdVar", _Product + "." + _Name, _Value);
        }
    }

    /// <summary>
    /// An object stored in the database as XML, under its Dll name.
    /// </summary>
    public abstract class DbVarClass<T> where T : DbVarClass<T>
    {
        protected abstract string Dll { get; }

        public void Write(Db db, bool replace)
        {
            if (replace)
                db.Rows.RemoveAll(r => r.Table == typeof(T).Name && r.Name == Dll);
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, this);
            db.Write(typeof(T).Name, Dll, writer.ToString());
        }

        /// <summary>
        /// Reads back the last object written under the name, or gives null.
        /// </summary>
        public static T Lookup(Db db, string name)
        {
            int i = db.Rows.FindLastIndex(r => r.Table == typeof(T).Name && r.Name == name);
            if (i < 0)
                return null;
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(db.Rows[i].Value));
        }
    }

    /// <summary>
    /// This machine's system record, kept under the tool's folder.
    /// </summary>
    public class SdSystem : DbVarClass<SdSystem>
    {
        protected override string Dll
        {
            get { return App.Current.ExecutionDir; }
        }

        public string Name { get; set; }
        public OsType OsType { get; set; }
    }
}
