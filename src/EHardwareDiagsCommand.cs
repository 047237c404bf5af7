using System.Linq;

namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enumeration representing hardware diagnostics commands supported by HardwareDiagsEventProcessor
    /// </summary>
    public enum EHardwareDiagsCommand
    {
        /// <summary>
        /// Comparable with hardware diagnostics API's 'ScanFromHardTTk' command type
        /// </summary>
        /// <remarks>Used to run the ttk scans.</remarks>
        RunComponentFromTtk,
        /// <summary>
        /// Comparable with hardware diagnostics API's 'Scan' command type
        /// </summary>
        /// <remarks>Used to run the Diagnostics scan from Alert &amp; HardwareTest page.</remarks>
        RunComponent,
        /// <summary>
        /// Comparable with hardware diagnostics API's 'QuickScan' command type
        /// </summary>
        /// <remarks>Used to run hardware diagnostics scan with component 'Express' from RunAllPage &amp; other default options</remarks>
        RunDefault,
        /// <summary>
        /// Comparable with hardware diagnostics API's 'Scan' command type with an enumeration request
        /// </summary>
        /// <remarks>Used to perform self-enumeration scan of hardware diagnostics</remarks>
        RunFullScan,
        
    }
}
