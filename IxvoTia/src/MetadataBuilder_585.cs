/*
 * Builds binding metadata for BitmapImage by layering three builders on one record.
 * MetadataBuilder_586 runs first and itself runs MetadataBuilder_475. The record therefore
 * receives MetadataBuilder_475's entries, then BitmapSource's PixelHeight and PixelWidth. Only
 * after that come the BitmapImage constructor, when the record was created here, and eight
 * BitmapImage dependency properties. The same record object is passed down the chain, so every
 * builder in it writes into one place.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_585
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.BitmapImage
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.BitmapImage
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				16,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage)
			);

			// Passes a non-null record, so MetadataBuilder_586 creates nothing and writes its
			// entries into this one.
			global::IxvoTia.MetadataBuilder_586.Build(metadata);

			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			// The eight BitmapImage properties follow, from AutoPlay through CreateOptions, each
			// added by its dependency property field after the inherited entries.
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.AutoPlayProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.IsAnimatedBitmapProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.IsPlayingProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.UriSourceProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.DecodePixelTypeProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.DecodePixelWidthProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.DecodePixelHeightProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage.CreateOptionsProperty);

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
	}

}
