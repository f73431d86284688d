/*
 * Builds the data-binding description of DragOverThemeAnimation. It creates a BindableType or
 * fills a caller's, runs MetadataBuilder_516 on it first, and then adds a constructor for new
 * descriptors and three dependency properties.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation
	/// </summary>
	internal static class MetadataBuilder_536
	{
		/// <summary>
		/// Standalone form; null as parent means a descriptor is created and an activator is
		/// attached.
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
				14,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation)
			);
			global::IxvoTia.MetadataBuilder_516.Build(build);
			// When a caller supplies the descriptor, no activator is added here, and construction
			// is left to whatever the caller registers.
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			// Direction, TargetName and ToOffset are each added through their DependencyProperty
			// field, in the order listed.
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation.DirectionProperty);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation.TargetNameProperty);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation.ToOffsetProperty);
			return build;
		}
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation();
	}
}
