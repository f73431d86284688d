/*
 * Builds binding metadata for WriteableBitmap on top of the BitmapSource builder. The record
 * collects MetadataBuilder_475's entries, then PixelHeight and PixelWidth, then PixelBuffer. No
 * constructor delegate is attached on either path. PixelBuffer is a plain property registered by
 * name, typed as IBuffer, with a getter only.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_592
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				9,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap)
			);

			global::IxvoTia.MetadataBuilder_586.Build(metadata);

			// The null setter leaves PixelBuffer with no write delegate; reads go through
			// GetPixelBuffer.
			metadata.AddProperty("PixelBuffer", typeof(global::Windows.Storage.Streams.IBuffer), getter: GetPixelBuffer, setter: null);

			return metadata;
		}

		/// <summary>
		/// Precedence is ignored and the value is read straight from the instance; an instance that
		/// is not a WriteableBitmap makes the cast throw InvalidCastException.
		/// </summary>
		private static object GetPixelBuffer(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap)instance).PixelBuffer;

	}

}
