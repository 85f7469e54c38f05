// Stand-in for the diagnostic host's registry access: one in-memory registry for the process,
// filled and read back through Windows .reg files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Registry view to open; the stand-in has one registry, so every view sees the same keys.
    /// </summary>
    public enum SystemView
    {
        Default,
        Native,
        X64
    }
}

namespace Alvovio.Diag.Framework.Win
{
    public enum RegValueKind
    {
        String,
        DWord
    }

    /// <summary>
    /// One named value of a registry key.
    /// </summary>
    public class RegValue
    {
        public string Name { get; internal set; }
        public RegValueKind Kind { get; internal set; }
        public object Value { get; internal set; }

        public string StringValue
        {
            get { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// An open registry key. Paths are case-insensitive and HKLM stands for HKEY_LOCAL_MACHINE.
    /// </summary>
    public class RegKey : IDisposable
    {
        private static readonly RegKey Root = new RegKey(string.Empty, null);

        private readonly Dictionary<string, RegKey> _Subkeys = new Dictionary<string, RegKey>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RegValue> _Values = new Dictionary<string, RegValue>(StringComparer.OrdinalIgnoreCase);

        private RegKey(string name, RegKey parent)
        {
            Name = name;
            Path = parent == null || parent == Root ? name : parent.Path + "\\" + name;
        }

        /// <summary>
        /// The key's own name, the last part of its path.
        /// </summary>
        public string Name { get; private set; }

        public string Path { get; private set; }

        public IEnumerable<RegValue> Values
        {
            get { return _Values.Values.ToList(); }
        }

        public IEnumerable<RegKey> Subkeys
        {
            get { return _Subkeys.Values.ToList(); }
        }

        #region " Open and change "

        /// <summary>
        /// Opens an existing key, or gives null when it is missing.
        /// </summary>
        public static RegKey Open(string path, SystemView view)
        {
            RegKey key = Root;
            foreach (string part in Split(path))
            {
                if (!key._Subkeys.TryGetValue(part, out key))
                    return null;
            }
            return key;
        }

        /// <summary>
        /// Opens a key, creating it and its parents where they are missing.
        /// </summary>
        public static RegKey Create(string path, SystemView view)
        {
            RegKey key = Root;
            foreach (string part in Split(path))
            {
                RegKey sub;
                if (!key._Subkeys.TryGetValue(part, out sub))
                {
                    sub = new RegKey(part, key);
                    key._Subkeys[part] = sub;
                }
                key = sub;
            }
            return key;
        }

        /// <summary>
        /// Deletes a key and everything below it.
        /// </summary>
        public static void Delete(string path)
        {
            string[] parts = Split(path);
            RegKey parent = Open(string.Join("\\", parts.Take(parts.Length - 1)), SystemView.Default);
            if (parent != null && parts.Length > 0)
                parent._Subkeys.Remove(parts[parts.Length - 1]);
        }

        private static string[] Split(string path)
        {
            string[] parts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && parts[0].Equals("HKLM", StringComparison.OrdinalIgnoreCase))
                parts[0] = "HKEY_LOCAL_MACHINE";
            return parts;
        }

        public bool TryGetValue(string name, out RegValue value)
        {
            return _Values.TryGetValue(name, out value);
        }

        public string GetStringValue(string name, string defaultValue)
        {
            RegValue value;
            return TryGetValue(name, out value) ? value.StringValue : defaultValue;
        }

        public void SetValue(string name, RegValueKind kind, object value)
        {
            object data = kind == RegValueKind.DWord ? (object)Convert.ToInt32(value, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            _Values[name] = new RegValue { Name = name, Kind = kind, Value = data };
        }

        public void Dispose()
        {
        }

        #endregion

        #region " .reg files "

        /// <summary>
        /// Imports the text of a Windows .reg file: [key], [-key] to delete one, "name"="text" and
        /// "name"=dword:hex.
        /// </summary>
        public static void Import(string regText)
        {
            RegKey key = null;
            foreach (string raw in regText.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("[-"))
                {
                    Delete(line.Substring(2, line.Length - 3));
                    key = null;
                }
                else if (line.StartsWith("["))
                {
                    key = Create(line.Substring(1, line.Length - 2), SystemView.Default);
                }
                else if (line.StartsWith("\"") && key != null)
                {
                    int i = 0;
                    string name = ReadQuoted(line, ref i);
                    string data = line.Substring(i + 1);
                    if (data.StartsWith("dword:"))
                        key.SetValue(name, RegValueKind.DWord, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber)));
                    else
                    {
                        i = 0;
                        key.SetValue(name, RegValueKind.String, ReadQuoted(data, ref i));
                    }
                }
            }
        }

        /// <summary>
        /// Reads a quoted text that starts at s[i], with \\ and \" escapes; leaves i after it.
        /// </summary>
        private static string ReadQuoted(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            for (i++; i < s.Length && s[i] != '"'; i++)
            {
                if (s[i] == '\\')
                    i++;
                sb.Append(s[i]);
            }
            i++;
            return sb.ToString();
        }

        /// <summary>
        /// Exports a key and everything below it as the text of a Windows .reg file.
        /// </summary>
        public static string Export(string path)
        {
            StringBuilder sb = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
            RegKey key = Open(path, SystemView.Default);
            if (key != null)
                key.Export(sb);
            return sb.ToString();
        }

        private void Export(StringBuilder sb)
        {
            sb.Append("\r\n[").Append(Path).Append("]\r\n");
            foreach (RegValue value in _Values.Values)
            {
                sb.Append('"').Append(Escape(value.Name)).Append("\"=");
                if (value.Kind == RegValueKind.DWord)
                    sb.Append("dword:").Append(((int)value.Value).ToString("x8"));
                else
                    sb.Append('"').Append(Escape(value.StringValue)).Append('"');
                sb.Append("\r\n");
            }
            foreach (RegKey sub in _Subkeys.Values)
                sub.Export(sb);
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion
    }

    /// <summary>
    /// The machine's program folders, as Windows records them in the registry.
    /// </summary>
    public class WinFolder
    {
        private const string CurrentVersionKey = @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion";

        public string ProgramFiles { get; private set; }
        public string ProgramFilesX86 { get; private set; }

        public static WinFolder Lookup(Db db)
        {
            using (RegKey key = RegKey.Open(CurrentVersionKey, SystemView.Native))
            {
                return new WinFolder
                {
                    ProgramFiles = key.GetStringValue("ProgramFilesDir", null),
                    ProgramFilesX86 = key.GetStringValue("ProgramFilesDir (x86)", null)
                };
            }
        }
    }
}
