using Alvovio.Diag.Products;
using Xunit;

namespace Alvovio.Diag.Products.Tests
{
    public class ProductSettingsFactoryTests
    {
        [Fact]
        public void ProductNameOfTheCloudEditionGivesInstalledScsSettings()
        {
            Machine.Load(Machine.Product("Alvovio Endpoint Protection Cloud", "22.20.2.57"));

            AlvovioSecurityProductSettings settings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();

            Assert.IsType<SCSProductSettings>(settings);
            Assert.True(settings.IsInstalled);
            Assert.Equal("22.20.2.57", settings.Version);
        }
    }
}
