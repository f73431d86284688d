/*
 * Builds binding metadata for VirtualSurfaceImageSource by handing the record to the
 * SurfaceImageSource builder, which in turn runs MetadataBuilder_475. Neither step attaches an
 * activator or adds properties. The record therefore ends up with only MetadataBuilder_475's
 * entries, whether it came from a caller or was created here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_591
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.VirtualSurfaceImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Imaging.VirtualSurfaceImageSource
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				6,
				typeof(global::Microsoft.UI.Xaml.Media.Imaging.VirtualSurfaceImageSource)
			);

			// Forwarding the non-null record makes the SurfaceImageSource builder write into it
			// instead of creating its own.
			global::IxvoTia.MetadataBuilder_589.Build(metadata);

			return metadata;
		}
	}

}
