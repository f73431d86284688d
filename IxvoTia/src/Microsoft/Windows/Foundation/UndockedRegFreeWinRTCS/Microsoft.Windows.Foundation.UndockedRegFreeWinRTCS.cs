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

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// Points the app runtime at the files shipped beside the executable instead of a system-wide
    /// install.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// Access the WindowsAppSDK to enforce loads the Microsoft.WindowsAppRunttime.dll.
        /// </summary>
        internal static void AccessWindowsAppSDK()
        {
            // The process id is recorded with the directory so a child process that inherits these
            // variables can tell they were set for another process.
            global::System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", global::System.AppContext.BaseDirectory);
            global::System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY_PID", global::System.Environment.ProcessId.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

            // NB:  Important - This call is evidence the WindowsAppSDK library WindowsAppRuntime.dll needs to be loaded.
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();

            // The int returned by the native call is ignored; only the side effect of loading the
            // library matters here.
            return;
        }
    }
}
