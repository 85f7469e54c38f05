namespace Alvovio.Diag.Products
{

    /// <summary>
    /// The WPP API used to pull the log
    /// </summary>
    public enum WPPLogType
    {
        /// <summary>
        /// The Windows tracing API
        /// </summary>
        WinAPI,
        /// <summary>
        /// The internal WPP Tracer
        /// </summary>
        WinAutoLogger
    }
}
