/*
 * Builds the data-binding description of DrillOutThemeAnimation. It creates a BindableType or
 * fills the caller's, has MetadataBuilder_516 add its entries first, attaches a constructor only
 * to a descriptor made here, and registers entrance and exit target properties.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation
	/// </summary>
	internal static class MetadataBuilder_539
	{
		/// <summary>
		/// Entry point for a standalone description; null tells the other overload to create the
		/// descriptor and add the activator.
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
				15,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation)
			);
			// Ordering matters only for where entries land: the base entries go in before the four
			// added below.
			global::IxvoTia.MetadataBuilder_516.Build(build);
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			// Four DependencyProperty registrations covering entrance and exit, each by name and
			// by target, with no getter or setter written here.
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation.EntranceTargetNameProperty);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation.EntranceTargetProperty);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation.ExitTargetNameProperty);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation.ExitTargetProperty);
			return build;
		}
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation();
	}
}
