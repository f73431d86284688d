/*
 * Describes MenuFlyout to Uno's binding system. Build creates or fills an IBindableType and lets
 * MetadataBuilder_208 add the base properties. It registers a MenuFlyout factory only when it
 * created the descriptor itself, and then adds Items and MenuFlyoutPresenterStyle.
 */
using System;
using Uno.UI.Xaml;
using Uno.UI.DataBinding;
using System.Threading.Channels;
using Google.Protobuf.Collections;
using System.Runtime.CompilerServices;
using Windows.System;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI.StartScreen;
using Google.Protobuf;
using Uno.Disposables;
using Windows.Storage.Streams;
using GLib;
using Uri=System.Uri;
using System.Buffers;
using System.Net.NetworkInformation;
using Tmds.DBus.Protocol;
using System.Net.WebSockets;
using NAudio.Wave;
namespace IxvoTia
{
	internal static class MetadataBuilder_276
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			// The null parent makes the other overload create the descriptor and install the
			// MenuFlyout activator.
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// A descriptor passed in by a derived type's builder keeps its own id and type; 23 and
			// MenuFlyout apply only to one created here.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					23, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MenuFlyout) // type
				);
			// The base properties go onto the same descriptor object before the MenuFlyout ones.
			MetadataBuilder_208.Build(bindableType);
			// Skipping the factory for a passed-in descriptor leaves the derived type's builder in
			// charge of what is instantiated.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MenuFlyout.ItemsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MenuFlyout.MenuFlyoutPresenterStyleProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MenuFlyout();
		}
	}
}
