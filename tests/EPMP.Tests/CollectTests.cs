/*
 * Checks what CollectProduct and the GetNISDefinitionDates and SelsarexServices commands write
 * into the Db. Each test builds an EPMP from .reg text through Machine, runs the collection or a
 * command, and reads rows back with Machine.Row. The Paths and Defs constants supply the registry
 * keys. Run is the helper that starts GetNISDefinitionDates for a product.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    /// <summary>
    /// What CollectProduct and the commands of EPMP.xml write.
    /// </summary>
    public class CollectTests
    {
        /// <summary>
        /// The .reg escapes turn C:\\Root into C:\Root. SUBDIR names BASEDIR in lower case, LOOPA
        /// and LOOPB name each other, and NAME holds no path. The CurrentVersion key comes last, so
        /// text appended after Paths lands in it.
        /// </summary>
        private const string Paths = @"
[HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\Common Client\PathExpansionMap]
""ROOT""=""C:\\Root""
""BASEDIR""=""%ROOT%\\Base""
""SUBDIR""=""%basedir%\\Sub""
""LOOPA""=""%LOOPB%\\a""
""LOOPB""=""%LOOPA%\\b""
""NAME""=""not a path""
""USESNAME""=""%NAME%\\x""
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion]
""ProgramFilesDir""=""C:\\Program Files""
";

        /// <summary>
        /// NAVENG holds a definitions folder whose last part is the revision, while PLAIN holds the
        /// revision alone. The MicroDefsB.Current entry sits under another key, and Identifiers and
        /// ProductInfo give the endpoint id and serial number.
        /// </summary>
        private const string Defs = @"
[HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\SharedDefs\AVDefs]
""NAVENG""=""C:\\Defs\\VirusDefs\\20261213.021""
""PLAIN""=""20261201.001""
[HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\SharedDefs\MicroDefsB.Current]
""SDS""=""C:\\Defs\\MicroDefs\\20261213.003""
[HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\Identifiers]
""MID""=""MID-1""
[HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\{0C55C096-0F1D-4F28-AAA2-85EF591126E7}\ProductInfo]
""PSN""=""PSN-2""
";

        [Fact]
        public void SelsarexPathsExpandsThePathVariables()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs) + Paths);

            product.CollectProduct();

            Assert.Equal(@"C:\Root\Base", Machine.Row(product.Db, "MapDir", "Selsarex_BASEDIR"));
            // %basedir% matches BASEDIR despite the difference in case.
            Assert.Equal(@"C:\Root\Base\Sub", Machine.Row(product.Db, "MapDir", "Selsarex_SUBDIR"));
            // Inside the cycle the repeated LOOPA expands to nothing, so LOOPB gives \b and LOOPA
            // then appends \a, giving \b\a.
            Assert.Equal(@"\b\a", Machine.Row(product.Db, "MapDir", "Selsarex_LOOPA"));
            // NAME is not a path, so it gets no row of its own and expands to nothing inside
            // USESNAME.
            Assert.Equal(@"\x", Machine.Row(product.Db, "MapDir", "Selsarex_USESNAME"));
            Assert.DoesNotContain(product.Db.Rows, r => r.Name == "Selsarex_NAME");
            // The engine folders are built from BASEDIR although the registry names no ENGINE
            // variable.
            Assert.Equal(Path.Combine(@"C:\Root\Base", "Engine"), Machine.Row(product.Db, "MapDir", "Selsarex_ENGINE_BYSH"));
            Assert.Equal(Path.Combine(@"C:\Root\Base", "Engine64"), Machine.Row(product.Db, "MapDir", "Selsarex_ENGINE64_BYSH"));
            // Without a ProgramFilesDir (x86) value, ProgramFiles32 falls back to ProgramFilesDir.
            Assert.Equal(@"C:\Program Files", Machine.Row(product.Db, "MapDir", "ProgramFiles32"));

            // The appended value joins the CurrentVersion key. Its .reg text is C:\\x86, which is
            // read back as C:\x86 and is then preferred for ProgramFiles32.
            product = Machine.Epmp(Machine.Product(Machine.Scs) + Paths + "\"ProgramFilesDir (x86)\"=\"C:\\\\x86\"\n");
            product.CollectProduct();
            Assert.Equal(@"C:\x86", Machine.Row(product.Db, "MapDir", "ProgramFiles32"));
        }

        [Fact]
        public void DefinitionDatesOfScsWithItsEndpointIdAndSerialNumber()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs) + Defs);
            product.CollectProduct();

            // With every Defs key present, the command reports Success.
            Assert.Equal(SdCmdTbl.Status.Success, Run(product));

            NISDefinitionDates dates = DbVarClass<NISDefinitionDates>.Lookup(product.Db, "EPMP.dll");
            // Only AVDefs values are listed, in this order, each with the last part of its data as
            // the revision. The MicroDefsB.Current entry is therefore absent.
            Assert.Equal(new[] { "AVDefs NAVENG 20261213.021", "AVDefs PLAIN 20261201.001" }, dates.DefinitionDatesList.Select(d => d.Name + " " + d.ValueName + " " + d.DateRevision));
            Assert.Equal("MID-1", Machine.Row(product.Db, "DbVar", "SCS.ENDPOINTID"));
            Assert.Equal("PSN-2", Machine.Row(product.Db, "DbVar", "SCS.SN"));
        }

        [Fact]
        public void DefinitionDatesOfEPCloudTakeTheSerialNumberFromMid()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.EPCloud) + Defs);
            product.CollectProduct();

            Run(product);

            // For EPCloud the serial number comes from MID and is stored under NIS.SN, and no
            // endpoint id row is written.
            Assert.Equal("MID-1", Machine.Row(product.Db, "DbVar", "NIS.SN"));
            Assert.DoesNotContain(product.Db.Rows, r => r.Name == "SCS.ENDPOINTID");
        }

        [Fact]
        public void DefinitionDatesArePartialWithoutDefinitionsAndCancelledWithoutSettings()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));

            // Without any definitions keys the command still runs, but it reports Partial and the
            // list stays empty.
            Assert.Equal(SdCmdTbl.Status.Partial, Run(product));
            Assert.Empty(DbVarClass<NISDefinitionDates>.Lookup(product.Db, "EPMP.dll").DefinitionDatesList);

            // CurrentProductSettings is static, so clearing it affects every product. The command
            // then stops as Cancelled and logs that the silo id was not found.
            EPMP.CurrentProductSettings = null;
            Assert.Equal(SdCmdTbl.Status.Cancelled, Run(product));
            Assert.Contains(product.Db.Rows, r => r.Table == "CmdLog" && r.Value.Contains("silo id not found"));
        }

        [Fact]
        public void SelsarexServicesWritesTheServiceOfTheInstalledEdition()
        {
            // The services row goes to the system Db from App.Current, not to the product's Db.
            Db system = App.Current.Sdb.OpenDb();
            // HKLM in the key path is read as HKEY_LOCAL_MACHINE, and the Start dword of 2 is
            // written as Start=2.
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs) + "[HKLM\\SYSTEM\\CurrentControlSet\\Services\\SCS]\n\"Start\"=dword:00000002\n");
            SelsarexServices services = new SelsarexServices() { Db = product.Db };

            Assert.Equal(SdCmdTbl.Status.OK, services.Run());
            Assert.Equal(("SCSServices", "SCS", "Start=2"), system.Rows.Last());

            int rows = system.Rows.Count;
            // After loading empty .reg text the command still returns OK, but it adds no row.
            Machine.Load(string.Empty);
            Assert.Equal(SdCmdTbl.Status.OK, services.Run());
            Assert.Equal(rows, system.Rows.Count);
        }

        [Fact]
        public void TheCommandListNamesTheProductsCommands()
        {
            // ProductFileXml names exactly one command list, which is read from the test output
            // folder.
            XDocument list = XDocument.Load(Path.Combine(AppContext.BaseDirectory, new EPMP().ProductFileXml.Single()));

            // Each Command element's Type is resolved in the EPMP assembly. An unresolved name
            // gives null, so it fails the comparison, and so does a different order.
            Assert.Equal(new[] { typeof(GetNISDefinitionDates), typeof(SelsarexServices) }, list.Root.Elements("Command").Select(c => typeof(EPMP).Assembly.GetType(c.Attribute("Type").Value)));
        }

        /// <summary>
        /// Runs GetNISDefinitionDates against the product's Db and source, for its short name, and
        /// returns the status.
        /// </summary>
        private static SdCmdTbl.Status Run(EPMP product)
        {
            return new GetNISDefinitionDates() { Db = product.Db, Source = product.Source, ForProduct = product.ShortName }.Run();
        }
    }
}
