/*
 * Expands the path variables stored under a silo's PathExpansionMap registry key into directories
 * and maps each one through the owning product writer. Map reads the path-like string values into
 * a dictionary keyed by lower-case name and expands the %name% references between them
 * recursively. Each result is mapped as Selsarex_NAME, Engine folders are added under BASEDIR, and
 * the 32-bit Program Files folder is mapped last. All mapping goes through
 * ISelsarexProductWrite.MapDir, and the writer's Db supplies the Windows folder lookup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class maps expands Selsarex's path variables
    /// into valid paths on disk.  Selsarex's path variables
    /// control where productions are installed.  They're
    /// located here:
    ///   HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\(silo)\Common
    ///      Client\PathExpansionMap
    /// </summary>
    internal class SelsarexPaths
    {
        /// <summary>
        /// The writer whose MapDir and Db receive every mapped folder.
        /// </summary>
        private readonly ISelsarexProductWrite _Selsarex;
        private readonly string _Silo;

        internal SelsarexPaths( ISelsarexProductWrite selsarex, string silo )
        {
            _Selsarex = selsarex;
            _Silo = silo;
        }

        internal void Map()
        {
            //retrieve selsarex's path variables into a dictionary:
            Dictionary<string,string> paths = GetSelsarexPaths();

            //stringtogether selsarex's path variables, mapping them to 
            //the corresponding directories on disk:
            MapPaths( paths );

            //map in engine-specific paths
            MapEnginePaths( paths );

            //map in 32-bit program directories:
            Write32BitPrograms();
        }

        /// <summary>
        /// Key suffixes passed to MakeKeyName, giving "Selsarex_ENGINE_BYSH" and
        /// "Selsarex_ENGINE64_BYSH".
        /// </summary>
        internal const string Engine = "ENGINE_BYSH";
        internal const string Engine64 = "ENGINE64_BYSH";
        private void MapEnginePaths( Dictionary<string,string> paths )
        {
            string basedir;
            // Keys in paths are lower case, so the lookup uses "basedir"; without a BASEDIR value
            // no engine folder is mapped.
            if (!paths.TryGetValue("BASEDIR".ToLowerInvariant(), out basedir ))
                return;
            // A fresh destination dictionary is used, so BASEDIR is expanded again here rather
            // than reusing what MapPaths produced.
            basedir = ExpandProductDir("BASEDIR", paths, new Dictionary<string, string>());

            var engineDir = Path.Combine(basedir, "Engine");

            this._Selsarex.MapDir(SystemView.Default, engineDir, MakeKeyName(Engine));

            // On a 32-bit OS only the Engine folder is mapped; otherwise Engine64 is mapped as
            // well.
            if (SymHelpProperties.Current.Architecture == Alvovio.Diag.Framework.SdOs.OsArchitecture.Os32Bit)
                return;

            engineDir = Path.Combine(basedir, "Engine64");
            this._Selsarex.MapDir(SystemView.Default, engineDir, MakeKeyName(Engine64));
        }

        private Dictionary<string, string> GetSelsarexPaths()
        {
            Dictionary<string, string> paths =
                new Dictionary<string, string>();

            try
            {
                //open the selsarex path registry key
                using (RegKey selsarexKey = RegKey.Open(
                    "HKLM\\Software\\Selsarex\\" +
                    _Silo + "\\Common Client\\PathExpansionMap",
                    SystemView.Native))
                {
                    if (selsarexKey != null)
                    {
                        foreach (RegValue value in selsarexKey.Values)
                        {
                            // Non-string values are skipped, and a string is kept only if IsPath
                            // accepts it.
                            if (value.Kind == RegValueKind.String)
                            {
                                string path = value.StringValue;
                                // Names are lower-cased, so two values whose names differ only in
                                // case share one entry and the one read later wins. A failure
                                // while opening or reading leaves the entries gathered so far.
                                if (IsPath(path))
                                    paths[value.Name.ToLowerInvariant()] = value.StringValue;
                            }
                        }
                    }
                }
            }
            catch
            { }

            //done: return dictionary:
            return paths;
        }

        private void Write32BitPrograms()
        {
            try
            {
                WinFolder winfolder = WinFolder.Lookup(_Selsarex.Db);
                // Prefers the x86 Program Files folder; when that is empty, the ordinary Program
                // Files folder is mapped under the same key.
                if (!string.IsNullOrEmpty(winfolder.ProgramFilesX86))
                    _Selsarex.MapDir(SystemView.Default,
                        winfolder.ProgramFilesX86, "ProgramFiles32");
                else
                    _Selsarex.MapDir(SystemView.Default,
                        winfolder.ProgramFiles, "ProgramFiles32");
            }
            catch
            {
            }
        }

        private void MapPaths( Dictionary<string,string> paths )
        {
            Dictionary<string,string> destination =
                new Dictionary<string,string>();
            // One destination dictionary is shared across the loop, so a variable referenced by
            // several others is expanded only once.
            foreach (var kp in paths)
            {
                var path = ExpandProductDir(kp.Key, paths, destination);
                // The key name uses the upper-case variable name, e.g. "basedir" becomes
                // "Selsarex_BASEDIR".
                _Selsarex.MapDir(SystemView.Default, path, MakeKeyName(kp.Key.ToUpperInvariant()));
            }
        }

        /// <summary>
        /// Example: "ENGINE_BYSH" gives "Selsarex_ENGINE_BYSH".
        /// </summary>
        public static string MakeKeyName(string key)
        {
            return "Selsarex_" + key;
        }

        private string ExpandProductDir(string id, Dictionary<string, string> source, Dictionary<string, string> destination)
        {
            // References inside values may use any case, while both dictionaries hold lower-case
            // keys.
            id = id.ToLowerInvariant();
            string path;

            //test: already mapped this product:
            if (destination.TryGetValue(id, out path))
                return path ?? "";

            //test: product directory not found in registry:
            if (!source.TryGetValue(id, out path))
                return "";

            //prevents an infinite loop:
            destination[id] = null;

            StringBuilder result =
                new StringBuilder(path.Length * 2);

            // Splitting on '%' puts literal text at even indexes and variable names at odd ones.
            // For example, "%basedir%\Engine" gives ["", "basedir", "\Engine"], so the result is
            // BASEDIR's expansion followed by "\Engine".
            string[] parts = path.Split('%');
            for (int i = 0; i < parts.Length; ++i)
            {
                // Unknown names, and references back to a variable still being expanded, become
                // empty text. A cycle such as a referring to b and b to a therefore ends instead
                // of recursing.
                if (0 == (i & 1))
                    result.Append(parts[i]);
                else
                    result.Append(ExpandProductDir(parts[i], source, destination));
            }
            // The finished text replaces the null placeholder, so later references reuse it.
            destination[id] = result.ToString();
            return result.ToString();
        }

        /// <summary>
        /// Accepts a UNC path, a value starting with a variable reference, or a drive path such as
        /// "C:\"; "C:" alone and "1:\" are rejected.
        /// </summary>
        private bool IsPath(string s)
        {
            //test: unc path:
            if (s.StartsWith(@"\\") || s.StartsWith("%"))
                return true;

            //test: looks like this: "C:\"?
            if (s.Length < 3) return false;
            if ((s[1] != ':') || (s[2] != '\\')) return false;
            if (char.ToUpper(s[0]) < 'A') return false;
            if (char.ToUpper(s[0]) > 'Z') return false;

            //yes:
            return true;
        }
    }
}
