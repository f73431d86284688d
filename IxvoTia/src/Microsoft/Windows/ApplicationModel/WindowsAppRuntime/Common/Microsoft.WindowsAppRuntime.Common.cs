using global::System;
using global::System.Collections.Generic;
using global::System.Data;
using global::System.Diagnostics;
using global::System.IO;
using global::System.Linq;
using global::System.Net.Http;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using global::System.Text;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::System.Xml;
using global::Windows.ApplicationModel;
using global::Windows.Storage;
using global::Windows.Storage.Streams;
using global::Windows.UI.Popups;
using global::Windows.UI.StartScreen;
using global::Windows.UI.ViewManagement;
using global::WinRT;
using global::Windows.Foundation;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common { 
    /// <summary>
    /// Runs once when this assembly loads, before Main, so the app runtime is ready before any
    /// WinRT type is touched.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// The module initializer to utilize the WindowsAppSDK dependencies.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Must precede any Windows App SDK activation; afterwards the runtime would already be
            // resolved without these settings.
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
            return;
        }
    }
}
