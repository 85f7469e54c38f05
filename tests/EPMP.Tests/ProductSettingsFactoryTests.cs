/*
 * Checks how ProductSettingsFactory picks and caches a settings type from the product silo key.
 * PRODUCTNAME selects SCS or EPCloud settings, SERVICENAME is the fallback when the name is
 * unknown or absent, and a missing key gives EPCloud settings that are not installed. Each test
 * rebuilds the registry with Machine.Load, which also clears the cached settings.
 */
using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    public class ProductSettingsFactoryTests
    {
        [Fact]
        public void ProductNameOfTheCloudEditionGivesInstalledScsSettings()
        {
            Machine.Load(Machine.Product(Machine.Scs, "22.20.2.57"));

            AlvovioSecurityProductSettings settings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();

            Assert.IsType<SCSProductSettings>(settings);
            Assert.True(settings.IsInstalled);
            Assert.Equal("22.20.2.57", settings.Version);
            // All four version parts are parsed from 22.20.2.57.
            Assert.Equal(new[] { 22, 20, 2, 57 }, new[] { settings.MajorVersion, settings.MinorVersion, settings.PatchVersion, settings.BuildVersion });
            // The result is kept as the factory's current setting.
            Assert.Same(settings, ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting);
        }

        [Fact]
        public void ProductNameOfTheEndpointEditionGivesEPCloudSettings()
        {
            Machine.Load(Machine.Product(Machine.EPCloud, "22.15"));

            AlvovioSecurityProductSettings settings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();

            Assert.IsType<EPCloudProductSettings>(settings);
            Assert.True(settings.IsInstalled);
            Assert.Equal("NIS", settings.ServiceName);
            // The parts missing from 22.15 come back as 0.
            Assert.Equal(new[] { 22, 15, 0, 0 }, new[] { settings.MajorVersion, settings.MinorVersion, settings.PatchVersion, settings.BuildVersion });
        }

        [Fact]
        public void ServiceNameIsReadWhenTheProductNameIsUnknownOrMissing()
        {
            string service = "\"SERVICENAME\"=\"Alvovio Unified Endpoint Protection\"\n";
            // An unknown product name still gives installed SCS settings when SERVICENAME is
            // present.
            Machine.Load(Machine.Product("Some Other Product") + service);
            Assert.IsType<SCSProductSettings>(ProductSettingsFactory.GetCurrentSCProductBuildSetting());
            Assert.True(ProductSettingsFactory.GetCurrentSCProductBuildSetting().IsInstalled);

            // A silo key holding only SERVICENAME is also enough to count as installed.
            Machine.Load($"[{Machine.Silo}]\n" + service);
            Assert.True(ProductSettingsFactory.GetCurrentSCProductBuildSetting().IsInstalled);
        }

        [Fact]
        public void NoSiloKeyGivesEPCloudSettingsThatAreNotInstalled()
        {
            Machine.Load(string.Empty);

            AlvovioSecurityProductSettings settings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();

            Assert.IsType<EPCloudProductSettings>(settings);
            Assert.False(settings.IsInstalled);
            // Settings for an absent product are not cached.
            Assert.Null(ProductSettingsFactory.CurrentAlvovioSecurityProdBuildSetting);
        }
    }
}
