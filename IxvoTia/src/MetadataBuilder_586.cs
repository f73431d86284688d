/*
 * Builds binding metadata for BitmapSource. The caller's record or a new one is filled first by
 * MetadataBuilder_475 and then with the PixelHeight and PixelWidth dependency properties. No
 * activator is attached on either path, so a record made by the parameterless Build has no
 * constructor delegate. The BitmapImage and WriteableBitmap builders call this as their base step,
 * passing their own records in.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_586
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.BitmapSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.BitmapSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				8,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.BitmapSource)
			);

			global::IxvoTia.MetadataBuilder_475.Build(metadata);

			// Runs for callers' records too, so BitmapImage and WriteableBitmap metadata both gain
			// these two entries, height first.
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapSource.PixelHeightProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapSource.PixelWidthProperty);

			return metadata;
		}
	}

}
