#pragma warning disable 0169 // is never used
#pragma warning disable 1591 // XML documentation warning
#nullable enable
using System.Runtime.InteropServices;
using WinRT;
using WinRT.Interop;

namespace WinRT.MitraVtableClasses
{
    /// <summary>
    /// Lists the WinRT interfaces a MitraDelegate instance answers to when handed to native code,
    /// so the XAML runtime can query it as an application.
    /// </summary>
    internal sealed class IxvoTia_MitraDelegateWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // Order and pairing matter: each IID must travel with the vtable of the same
                    // interface, or native calls land in the wrong methods.
                    IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr
                },
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
}
