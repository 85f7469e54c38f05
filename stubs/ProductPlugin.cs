// Stand-in for the diagnostic host's product plug-in framework: the base class of a product
// plug-in, the help links, the health-check fixes and the OS records that a plug-in reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag
{
    /// <summary>
    /// A file of a running process.
    /// </summary>
    public class FileInfo
    {
        public string Name { get; set; }
        public string NativePath { get; set; }
    }
}

namespace Alvovio.Diag.Framework
{
    public enum ProductBrand
    {
        Consumer,
        Enterprise
    }

    public enum ProductType
    {
        Security
    }

    public enum ProductStatus
    {
        NotInstalled,
        Running,
        Success
    }

    /// <summary>
    /// A product plug-in. The host creates it, sets its Db, calls OnInit and then CollectProduct.
    /// </summary>
    public abstract class ProductWrite
    {
        public Db Db { get; set; }
        public string Version { get; set; }
        public ProductStatus Status { get; set; }
        public int RId { get; set; }

        public abstract string Name { get; set; }
        public abstract string ShortName { get; set; }
        public abstract List<string> ProductFileXml { get; }
        public abstract DebugModel CurrentDebugSettings { get; }
        public abstract ProductBrand Brand { get; }
        public abstract ProductType Type { get; set; }
        public abstract bool IsDisplayed { get; set; }
        public abstract Assembly Assembly { get; }
        public abstract ObjectName Source { get; set; }
        public abstract bool HasDebugLogging { get; }
        public abstract bool HasAdvancedDebugOptions { get; }
        protected abstract ICollection<SdProdVersion> RecognizedVersions { get; }

        public abstract void OnInit();
        public abstract void CollectProduct();
        public abstract void ReadProduct();
        public abstract IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi();

        public bool IsInstalled
        {
            get { return Status != ProductStatus.NotInstalled; }
        }

        /// <summary>
        /// The status of the installed version among the recognised versions of this product.
        /// </summary>
        public SdProdVersionTbl.VersionStatus VersionStatus
        {
            get
            {
                if (!IsInstalled)
                    return SdProdVersionTbl.VersionStatus.NotInstalled;
                SdProdVersion known = RecognizedVersions.FirstOrDefault(v => v.ShortName == ShortName && v.Version == Version);
                return known == null ? SdProdVersionTbl.VersionStatus.Unrecognized : known.Status;
            }
        }

        /// <summary>
        /// Records a product folder under a name.
        /// </summary>
        protected void MapDir(SystemView view, string dir, string name)
        {
            Db.Write("MapDir", name, dir);
        }

        /// <summary>
        /// Creates a type by name from a dll in the tool's folder.
        /// </summary>
        protected T CreateUi<T>(string dll, string type)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, dll));
            return (T)Activator.CreateInstance(assembly.GetType(type, true));
        }
    }

    public interface IAutofixHandler
    {
    }

    public interface IAutofixProductPlugin
    {
        IAutofixHandler LookupFix(string id);
    }
}

namespace Alvovio.Diag.Framework.Win.DataProtection
{
    /// <summary>
    /// The host's health-check fixes; a plug-in only picks one.
    /// </summary>
    public class RHC_SystemDateTime
    {
        public class Autofix : IAutofixHandler
        {
            public Autofix(bool interactive)
            {
            }
        }
    }

    public class RHC_NISProfileList
    {
        public class Autofix : IAutofixHandler
        {
        }
    }

    public class RHC_UpdateFailure
    {
        public class Autofix : IAutofixHandler
        {
        }
    }

    public class RHC_CorruptedLicense
    {
        public class Autofix : IAutofixHandler
        {
        }
    }

    public class RHC_Bfe
    {
        public class Autofix : IAutofixHandler
        {
        }
    }
}

namespace Alvovio.Diag.Framework.SdOs
{
    public enum OsType
    {
        Other,
        Windows
    }

    public enum OsArchitecture
    {
        Os32Bit,
        Os64Bit
    }

    /// <summary>
    /// One registry value of a key that a check looks at.
    /// </summary>
    public class RegEntry
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The Base Filtering Engine's registry keys on this OS.
    /// </summary>
    public abstract class BaseBfeRegistryEntries
    {
        private const string BfeKey = @"HKLM\SYSTEM\CurrentControlSet\Services\BFE";

        protected BaseBfeRegistryEntries(OsType osType, OsArchitecture osArchitecture)
        {
        }

        /// <summary>
        /// Reads each key under the BFE service key, with its values, by its path.
        /// </summary>
        protected SortedDictionary<string, List<RegEntry>> GetOsSpecificBfeKeys()
        {
            SortedDictionary<string, List<RegEntry>> keys = new SortedDictionary<string, List<RegEntry>>(StringComparer.OrdinalIgnoreCase);
            Read(RegKey.Open(BfeKey, SystemView.Native), keys);
            return keys;
        }

        private static void Read(RegKey key, SortedDictionary<string, List<RegEntry>> keys)
        {
            if (key == null)
                return;
            foreach (RegKey sub in key.Subkeys)
            {
                keys[sub.Path] = sub.Values.Select(v => new RegEntry { Name = v.Name, Value = v.Value }).ToList();
                Read(sub, keys);
            }
        }
    }
}

namespace Alvovio.Help
{
    /// <summary>
    /// The advanced debug options page of a product; the host hands it the model to show.
    /// </summary>
    public interface IAdvancedDebugOptionsUi
    {
        DebugModel Model { get; set; }
    }

    /// <summary>
    /// A help link of a product.
    /// </summary>
    public class SymHelpLink
    {
        public enum Key
        {
            Home,
            Support,
            Report,
            Oddbug
        }

        private readonly Key _Key;
        private readonly string _Text;

        public SymHelpLink(Key key, string product, string id, int brand)
        {
            _Key = key;
            _Text = product + " " + id + " " + brand;
        }

        public void Write(Db db)
        {
            db.Write("SymHelpLink", _Key.ToString(), _Text);
        }
    }

    public static class HelpExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static void ReportToAlvovio(this Exception e, Db db)
        {
            db.Write("Exception", "Alvovio", e.Message);
        }
    }
}

namespace Alvovio.Help.Globals
{
    public class SymHelpProperties
    {
        public static SymHelpProperties Current { get; } = new SymHelpProperties();

        public OsArchitecture Architecture
        {
            get { return Environment.Is64BitOperatingSystem ? OsArchitecture.Os64Bit : OsArchitecture.Os32Bit; }
        }
    }
}

// Namespaces that EPMP imports without using anything in them.
namespace Alvovio.Diag.Framework.SdOVal
{
    internal class Marker
    {
    }
}

namespace Alvovio.Diag.Status.Ss
{
    internal class Marker
    {
    }
}

namespace Alvovio.Diag.Local
{
    internal class Marker
    {
    }
}

namespace Alvovio.Diag.Schema
{
    internal class Marker
    {
    }
}
