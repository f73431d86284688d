/*
 * Builds binding metadata for RenderTargetBitmap directly on MetadataBuilder_475, not through the
 * BitmapSource builder, and then adds its own PixelWidth and PixelHeight dependency properties.
 * The record is reused from the caller or created new. The RenderTargetBitmap constructor is
 * attached only when the record is created new.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_587
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				8,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap)
			);

			global::IxvoTia.MetadataBuilder_475.Build(metadata);

			// Skipped for a caller's record, so a derived type never inherits this constructor as
			// its activator.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			// These are RenderTargetBitmap's own property fields, added width first, the reverse
			// of the BitmapSource builder's order.
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap.PixelWidthProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap.PixelHeightProperty);

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap();
	}

}
