using System.Collections.Generic;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products.Report.Selsarex
{
    /// <summary>
    /// Names the service and process a product runs as, plus every service that belongs to the
    /// product.
    /// </summary>
    public interface IServiceSettings
    {
        /// <summary>
        /// Service name
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// Process name
        /// </summary>
        string ProcessName { get; }

        /// <summary>
        /// List of the services associated to the product.
        /// </summary>
        List<ScService> Services { get; }
    }
}
