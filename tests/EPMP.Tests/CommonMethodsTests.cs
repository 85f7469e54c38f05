/*
 * Checks the shared helpers of CommonMethods and the BFE registry readers against the in-memory
 * registry and the local file system. The tests cover path trimming, icon matching, parsing a
 * packed binary value into named records, typed registry reads, directory comparison, and the kept
 * BFE entries with their permission table. The registry tests fill the registry with Machine.Load
 * before reading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Products;
using Alvovio.Diag.Products.Product;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    public class CommonMethodsTests
    {
        [Fact]
        public void RelativePathDropsALeadingGuidAndIconsMatchByNameAndTail()
        {
            // A leading {GUID} is dropped, but the separator after it is kept. A path without a
            // GUID comes back unchanged.
            Assert.Equal(@"\App\run.exe", CommonMethods.GetRelativePath(@"{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\App\run.exe"));
            Assert.Equal(@"C:\App\run.exe", CommonMethods.GetRelativePath(@"C:\App\run.exe"));

            // Path.GetFileName splits at this OS's separator.
            string icon = "{0C55C096-0F1D-4F28-AAA2-85EF591126E7}/App/run.exe";
            // A process file matches when its name equals the icon's file name and its path ends
            // with the icon's path after the GUID. The same name in another folder does not match.
            Assert.True(CommonMethods.CheckIconInProcess(icon, new List<FileInfo>() { new FileInfo() { Name = "run.exe", NativePath = "/opt/App/run.exe" } }));
            Assert.False(CommonMethods.CheckIconInProcess(icon, new List<FileInfo>() { new FileInfo() { Name = "run.exe", NativePath = "/opt/Other/run.exe" } }));
        }

        [Fact]
        public void ParseValueDataReadsTheNamedRecordsAfterTheHeader()
        {
            // The buffer is a 20-byte header, three 1640-byte records and 100 spare bytes. The
            // text is UTF-16, so the 10-character header fills exactly 20 bytes.
            byte[] data = new byte[20 + 1640 * 3 + 100];
            Encoding.Unicode.GetBytes("ZZZZZZZZZZ").CopyTo(data, 0);
            // Each record holds its name at its start and its value 536 bytes in.
            Encoding.Unicode.GetBytes("Nyibivb-1").CopyTo(data, 20);
            Encoding.Unicode.GetBytes(@"P:\Cebtenz").CopyTo(data, 20 + 536);
            // The second record has a value but no name, and it is dropped from the result.
            Encoding.Unicode.GetBytes(@"P:\Rzcgl").CopyTo(data, 20 + 1640 + 536);
            // The third record has a name and no value, which gives an empty value.
            Encoding.Unicode.GetBytes("Frpbaq").CopyTo(data, 20 + 1640 * 2);
            // This text lies in the 100 spare bytes, too short for a whole record, so it is not
            // read.
            Encoding.Unicode.GetBytes("Cnegvny").CopyTo(data, 20 + 1640 * 3);

            List<KeyValuePair<string, string>> records = CommonMethods.ParseValueData(data);

            // The asserted names and values are what ParseValueData makes of the stored text, not
            // the stored bytes as written.
            Assert.Equal(new[] { "Alvovio-1=C:\\Program", "Second=" }, records.Select(r => r.Key + "=" + r.Value));
            // A header with no record after it gives an empty list, and so does null.
            Assert.Empty(CommonMethods.ParseValueData(new byte[20]));
            Assert.Empty(CommonMethods.ParseValueData(null));
        }

        [Fact]
        public void RegistryReadsGiveNullForWhatIsMissingOrOfAnotherKind()
        {
            // A temp path here holds no backslashes, which the .reg import would otherwise read as
            // escapes.
            string dir = Path.GetTempPath().TrimEnd('/');
            Machine.Load($"[{Machine.Silo}]\n\"Text\"=\"{dir}\"\n\"Gone\"=\"/no/such/dir\"\n\"Number\"=dword:00000001\n");
            RegKey key = RegKey.Open(Machine.Silo, SystemView.Default);

            Assert.Equal(dir, CommonMethods.ReadRegString(Machine.Silo, "Text", SystemView.Default));
            // A dword is of another kind, so the string read gives null rather than its number.
            Assert.Null(CommonMethods.ReadRegString(key, "Number"));
            // A missing key also gives null.
            Assert.Null(CommonMethods.ReadRegString(Machine.Silo + @"\Missing", "Text", SystemView.Default));
            Assert.Equal(dir, CommonMethods.ReadRegDir(key, "Text"));
            // ReadRegDir gives the string only when it names an existing directory.
            Assert.Null(CommonMethods.ReadRegDir(key, "Gone"));
        }

        [Fact]
        public void DirsMatchComparesFullPathsAndFailsOnBadOnes()
        {
            // Both sides are made full paths, so .. is resolved before the comparison.
            Assert.True(CommonMethods.DirsMatch("/tmp/a/../b", "/tmp/b"));
            // A difference in case alone does not match.
            Assert.False(CommonMethods.DirsMatch("/tmp/a", "/tmp/A"));
            // A null path makes the comparison return false instead of throwing.
            Assert.False(CommonMethods.DirsMatch(null, "/tmp/b"));
        }

        [Fact]
        public void BfeEntriesReadTheBfeKeysOnceAndKeepThem()
        {
            Machine.Load("[HKLM\\SYSTEM\\CurrentControlSet\\Services\\BFE\\Parameters\\Policy]\n\"Version\"=dword:00000002\n");

            // The NS entries are read while the registry holds the Policy key with Version 2.
            SortedDictionary<string, List<RegEntry>> ns = new NS_BfeRegistryEntries(OsType.Windows, OsArchitecture.Os64Bit).BFERegistryEntries;
            // After this Load the NSB reader sees only the Parameters key.
            Machine.Load("[HKLM\\SYSTEM\\CurrentControlSet\\Services\\BFE\\Parameters]\n");
            SortedDictionary<string, List<RegEntry>> nsb = new NSB_BfeRegistryEntries(OsType.Windows, OsArchitecture.Os64Bit).BFERegistryEntries;

            // The dword comes back as the number 2.
            Assert.Equal(2, ns[@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BFE\Parameters\Policy"].Single(e => e.Name == "Version").Value);
            // A new NS reader returns the same dictionary, so the entries are read once and kept,
            // and Version survives the second Load.
            Assert.Same(ns, new NS_BfeRegistryEntries(OsType.Windows, OsArchitecture.Os64Bit).BFERegistryEntries);
            Assert.Equal(new[] { @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BFE\Parameters" }, nsb.Keys);

            // Built-in users get ExecuteKey on the BFE keys, and everyone gets ReadKey.
            Assert.Equal(RegistryRights.ExecuteKey, BfeSecurityPermissions.Permissions[WellKnownSidType.BuiltinUsersSid]);
            Assert.Equal(RegistryRights.ReadKey, BfeSecurityPermissions.Permissions[WellKnownSidType.WorldSid]);
        }
    }
}
