using System;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Delegate used for notifying hardware diagnostics system enumeration to UI 
    /// </summary>
    public delegate void NotifyEnumeration();
}
