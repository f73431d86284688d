/*
 * Builds binding metadata for SvgImageSource on top of MetadataBuilder_475. An SvgImageSource
 * constructor is attached only when the record is created here, and then UriSource and the two
 * rasterize sizes are added as dependency properties. Like the RenderTargetBitmap builder, it does
 * not go through the BitmapSource builder, so that builder's PixelHeight and PixelWidth are not
 * added.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_590
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.SvgImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.SvgImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				9,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.SvgImageSource)
			);

			global::IxvoTia.MetadataBuilder_475.Build(metadata);

			// Skipped for a caller's record, so the SvgImageSource constructor lands only in a
			// record this call created.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			// Rasterize height is added before width, following UriSource, all by their dependency
			// property fields.
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.SvgImageSource.UriSourceProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.SvgImageSource.RasterizePixelHeightProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.SvgImageSource.RasterizePixelWidthProperty);

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Imaging.SvgImageSource();
	}

}
