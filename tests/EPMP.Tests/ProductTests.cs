/*
 * Runs EPMP and SBE the way the host does, OnInit then CollectProduct, on machines with SCS,
 * EPCloud or no product. It checks the properties and database rows each collection writes.
 * Machine.Epmp loads the registry and runs OnInit, while SBE is set up by hand in the same way. A
 * last test maps fix ids to their autofix types.
 */
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.DataProtection;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    /// <summary>
    /// The products as the host runs them: OnInit, then CollectProduct.
    /// </summary>
    public class ProductTests
    {
        [Fact]
        public void EpmpCollectsAnInstalledScs()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.Scs));

            product.CollectProduct();

            Assert.Equal("SCS_LT", product.Name);
            Assert.Equal("SCS", product.ShortName);
            Assert.Equal("22.20.2.57", product.Version);
            Assert.Equal(ProductStatus.Running, product.Status);
            Assert.Equal(SdProdVersionTbl.VersionStatus.Current, product.VersionStatus);
            Assert.True(product.HasAdvancedDebugOptions);
            // The FlowDoc summary row is keyed NIS.SCSSummary for SCS, and NIS.NISSummary for
            // EPCloud in the next test.
            Assert.Contains("SCS Summary", Machine.Row(product.Db, "FlowDoc", "NIS.SCSSummary"));
            Assert.Equal(EPMP.SiloGUID, Machine.Row(product.Db, "SdProdVar", "SCS.SiloID"));
            // The help links are written in this order.
            Assert.Equal(new[] { "Home", "Support" }, product.Db.Rows.Where(r => r.Table == "SymHelpLink").Select(r => r.Name));
            Assert.Equal(64355, product.RId);
            // Collecting sets the static serial number variable name, which Machine.Load resets to
            // empty between tests.
            Assert.Equal("SCS.SN", EPMP.serialnumbervar);
        }

        [Fact]
        public void EpmpOnEPCloudWritesTheNisSummaryAndItsSerialNumberName()
        {
            EPMP product = Machine.Epmp(Machine.Product(Machine.EPCloud, "22.15.2.26"));

            product.CollectProduct();

            Assert.Equal("EPCloud_LT", product.Name);
            Assert.Equal(SdProdVersionTbl.VersionStatus.Current, product.VersionStatus);
            Assert.Contains("EPCloud Summary", Machine.Row(product.Db, "FlowDoc", "NIS.NISSummary"));
            Assert.Equal("NIS.SN", EPMP.serialnumbervar);
        }

        [Fact]
        public void EpmpOnAMachineWithoutTheProductWritesOnlyTheLinks()
        {
            // An empty registry means there is no silo key.
            EPMP product = Machine.Epmp(string.Empty);

            product.CollectProduct();

            Assert.Equal(ProductStatus.NotInstalled, product.Status);
            Assert.False(product.HasAdvancedDebugOptions);
            // Without the product, the help links are the only rows written, and advanced debug
            // options are off.
            Assert.All(product.Db.Rows, r => Assert.Equal("SymHelpLink", r.Table));
        }

        [Fact]
        public void SbeHidesItsEntryWhenEPCloudIsInstalled()
        {
            Machine.Load(Machine.Product(Machine.EPCloud));
            SBE product = new SBE() { Db = new Db() };
            product.OnInit();

            product.CollectProduct();

            // SBE's entry is hidden when EPCloud is installed and shown for SCS.
            Assert.False(product.IsDisplayed);
            Assert.Equal(new[] { "Report", "Oddbug" }, product.Db.Rows.Where(r => r.Table == "SymHelpLink").Select(r => r.Name));

            // A new SBE is built and initialized against the reloaded registry.
            Machine.Load(Machine.Product(Machine.Scs));
            product = new SBE() { Db = new Db() };
            product.OnInit();
            product.CollectProduct();
            Assert.True(product.IsDisplayed);
        }

        [Fact]
        public void LookupFixGivesTheFixOfEachId()
        {
            // No machine setup: looking up a fix needs neither OnInit nor any registry values.
            EPMP product = new EPMP();

            Assert.IsType<RHC_SystemDateTime.Autofix>(product.LookupFix("RHC_SystemDateTime"));
            Assert.IsType<RHC_NISProfileList.Autofix>(product.LookupFix("RHC_NISProfileList"));
            Assert.IsType<RHC_UpdateFailure.Autofix>(product.LookupFix("RHC_UpdateFailure"));
            Assert.IsType<RHC_CorruptedLicense.Autofix>(product.LookupFix("RHC_CorruptedLicense"));
            Assert.IsType<RHC_Bfe.Autofix>(product.LookupFix("RHC_Bfe_Service"));
            // An id that only contains BfE, in a different case, also maps to the Bfe fix.
            Assert.IsType<RHC_Bfe.Autofix>(product.LookupFix("some BfE check"));
            // Unknown ids give null rather than throwing.
            Assert.Null(product.LookupFix("RHC_Unknown"));
        }
    }
}
