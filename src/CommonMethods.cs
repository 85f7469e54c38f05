/*
 * Static helpers for the product code: one matches an icon path against process file paths after
 * dropping a leading GUID, one decodes fixed-size records of ROT13-rotated UTF-16 text from a
 * binary blob, and the rest read registry strings and directories and compare directories by full
 * path. The path-based registry reader and DirsMatch return null or false when something throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using System.IO;

namespace Alvovio.Diag.Products
{
    public static class CommonMethods
    {
        /// <summary>
        /// Method to check if the path of Icon is in the list of processes path
        /// </summary>
        public static bool CheckIconInProcess(string iconpath, List<FileInfo> processes)
        {
            bool flag = false;
            foreach (FileInfo fileinfo in processes)
            {
                // True on the first entry whose Name equals the icon's file name exactly (ordinal,
                // case-sensitive) and whose NativePath ends with the icon path minus any leading
                // GUID; an empty list gives false.
                if (fileinfo.Name == Path.GetFileName(iconpath)
                    && fileinfo.NativePath.EndsWith(GetRelativePath(iconpath)))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        public static string GetRelativePath(string strTargetString)
        {
            // Strips one 8-4-4-4-12 hex GUID at the very start, each brace optional on its own, so
            // "{01234567-89ab-cdef-0123-456789abcdef}\App\a.exe" becomes "\App\a.exe"; other
            // strings come back unchanged.
            Regex reg = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}(\\}){0,1}",
                              RegexOptions.Singleline);
            return reg.Replace(strTargetString, "");
        }

        public static List<KeyValuePair<string, string>> ParseValueData(byte[] data)
        {
            ///fill up the list first : this is very manual guess, got it from reverse engineering
            /// NOTE: system software may do this way better, given the data type, length, etc
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (data != null && data.Length > 20)
            {
                // Records follow a 20-byte header at 1640 bytes each and a trailing partial record
                // is dropped, e.g. 3300 bytes gives (3300 - 20) / 1640 = 2 records.
                int count = (data.Length - 20) / 1640;  //structure size: 260 * 2 + 256 * 2 + 824
                for (int i = 0; i < count; i++)
                {
                    int start = 20 + 1640 * i;

                    // The name is up to 260 units at the record start and the path up to 256 units
                    // at byte 536, so reads end by byte 1048 and stay inside the counted data;
                    // records with an empty name are skipped.
                    string name = ReadRot13(data, start, 260);
                    string path = ReadRot13(data, start + 536, 256);
                    if (!string.IsNullOrEmpty(name))
                    {
                        list.Add(new KeyValuePair<string, string>(name, path));
                    }
                }
            }
            return list;
        }

        private static string ReadRot13(byte[] b, int offset, int max_chars)
        {
            StringBuilder sb = new StringBuilder(max_chars);
            for (int i = 0; i < max_chars; i++)
            {
                ushort c = BitConverter.ToUInt16(b, offset + i * 2);
                if (c == 0)
                    break;
                // Only ASCII letters rotate by 13, so 'N' becomes 'A' and 'a' becomes 'n'; a zero
                // unit read in the machine's byte order ends the string early.
                if ((c >= 0x61 && c <= 0x6D) || (c >= 0x41 && c <= 0x4D))
                    c += 13;
                else if ((c >= 0x6E && c <= 0x7A) || (c >= 0x4E && c <= 0x5A))
                    c -= 13;
                sb.Append((char)c);
            }
            return sb.ToString();
        }

        public static string ReadRegString(RegKey key, string valuename)
        {
            ///read the string value
            RegValue value;
            if (key.TryGetValue(valuename, out value) && value.Kind == RegValueKind.String)
            {
                return value.StringValue;
            }

            return null;
        }

        public static string ReadRegString(string keypath, string valuename, SystemView view)
        {
            try
            {
                using (RegKey key = RegKey.Open(keypath, view))
                    return ReadRegString(key, valuename);
            }
            catch
            {
                // A key that cannot be opened, or any other failure, yields null just like a
                // missing or non-string value.
                return null;
            }
        }

        public static string ReadRegDir(RegKey key, string valuename)
        {
            string dir = ReadRegString(key, valuename);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                return dir;
            return null;
        }

        public static bool DirsMatch(string dir1, string dir2)
        {
            try
            {
                // Relative parts resolve against the current directory before an ordinal,
                // case-sensitive comparison; null or malformed input throws inside GetFullPath and
                // gives false.
                return Path.GetFullPath(dir1) == Path.GetFullPath(dir2);
            }
            catch
            {
                return false;
            }
        }
    }
} ///namespace Alvovio.Diag.Products
