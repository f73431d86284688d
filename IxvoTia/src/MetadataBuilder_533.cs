/*
 * Builds the data-binding description of DoubleAnimationUsingKeyFrames. It creates a BindableType
 * or reuses the caller's, lets MetadataBuilder_516 add its entries first, and then registers the
 * constructor and the KeyFrames and EnableDependentAnimation properties.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames
	/// </summary>
	internal static class MetadataBuilder_533
	{
		/// <summary>
		/// Standalone entry point: passing null makes the other overload create the descriptor and
		/// add the activator.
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
				13,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames)
			);
			global::IxvoTia.MetadataBuilder_516.Build(build);
			// The activator goes only on a descriptor created here, so a caller that passes its
			// own descriptor keeps control of how instances are built.
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			// Read-only entry with a getter and a null setter, so bindings can read the key-frame
			// collection but cannot replace it.
			build.AddProperty("KeyFrames", typeof(global::Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrameCollection), GetKeyFrames, null);
			build.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames.EnableDependentAnimationProperty);
			return build;
		}
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames();
		/// <summary>
		/// The cast throws InvalidCastException for an instance of any other type, and the
		/// precedence argument is ignored.
		/// </summary>
		private static object GetKeyFrames(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames)instance).KeyFrames;
	}
}
