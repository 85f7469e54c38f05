using System.Collections.Generic;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products.NAV.Helpers
{
    /// <summary>
    /// The services of the installed edition.
    /// </summary>
    public static class NISServices
    {
        /// <summary>
        /// The service of the detected settings: "NIS" for EPCloud, "SCS" for SCS.
        /// </summary>
        public static List<ScService> CurrentServices
        {
            get
            {
                return new List<ScService>() { new ScService(ProductSettingsFactory.GetCurrentSCProductBuildSetting().ServiceName) };
            }
        }
    }
}
