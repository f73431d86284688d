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
    /// Declaring this import binds the process to the app runtime library, so loading fails early
    /// if the file is missing.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The DLLImport to enforce WindowsAppRuntime.dll loading.
        /// </summary>
        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
