/*
 * Builds the data-binding description of DragItemThemeAnimation. It creates or reuses a
 * BindableType, lets MetadataBuilder_516 add its entries first, and then adds a constructor for
 * new descriptors and the TargetName dependency property.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.DragItemThemeAnimation
	/// </summary>
	internal static class MetadataBuilder_535
	{
		/// <summary>
		/// Returns a fresh, fully populated descriptor by forwarding null to the other overload.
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
				12,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.DragItemThemeAnimation)
			);
			// Runs before the local AddProperty, so the entries from MetadataBuilder_516 come
			// first on the descriptor.
			global::IxvoTia.MetadataBuilder_516.Build(build);
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			// Passed as the DependencyProperty object itself, so no accessor delegates are written
			// for it here.
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DragItemThemeAnimation.TargetNameProperty);
			return build;
		}
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.DragItemThemeAnimation();
	}
}
