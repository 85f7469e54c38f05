using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Write side of a product: exposes its database and records which directory is mapped to which
    /// product name.
    /// </summary>
    interface ISelsarexProductWrite
    {
        /// <summary>
        /// Database
        /// </summary>
        Db Db { get; }

        /// <summary>
        /// Maps the specified directory with the specified product name
        /// </summary>
        /// <param name="view">System view of the medic log</param>
        /// <param name="dir">directory to map</param>
        /// <param name="name">product name</param>
        void MapDir(SystemView view, string dir, string name);
    }
}
