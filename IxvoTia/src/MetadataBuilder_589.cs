/*
 * Builds binding metadata for SurfaceImageSource by letting MetadataBuilder_475 fill either the
 * caller's record or a new one. No activator and no properties are added here, so the result holds
 * exactly MetadataBuilder_475's entries. The VirtualSurfaceImageSource builder reuses this step by
 * passing its record as parent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_589
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.SurfaceImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.SurfaceImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// With a parent passed in, this builder does nothing but forward that record to
			// MetadataBuilder_475.
			var metadata = parent ?? new BindableType(
				6,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.SurfaceImageSource)
			);

			global::IxvoTia.MetadataBuilder_475.Build(metadata);

			return metadata;
		}
	}

}
