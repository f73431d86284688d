/*
 * Builds the data-binding description of EasingPointKeyFrame. It creates a BindableType or fills
 * the caller's, has MetadataBuilder_531 add its entries first, and then attaches a constructor for
 * new descriptors and the EasingFunction dependency property.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.EasingPointKeyFrame
	/// </summary>
	internal static class MetadataBuilder_543
	{
		/// <summary>
		/// Standalone form; null as parent leads to a new descriptor with an activator.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null);
		}
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var build = parent ?? new global::Uno.UI.DataBinding.BindableType(
				8,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.EasingPointKeyFrame)
			);
			global::IxvoTia.MetadataBuilder_531.Build(build);
			// Only a descriptor created in this call gets the constructor, so one passed in keeps
			// whatever activator its caller sets.
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.EasingPointKeyFrame.EasingFunctionProperty);
			return build;
		}
		/// <summary>
		/// Returns object so the method group matches what AddActivator accepts.
		/// </summary>
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.EasingPointKeyFrame();
	}
}
