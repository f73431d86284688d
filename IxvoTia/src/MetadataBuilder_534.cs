/*
 * Builds the data-binding description of DoubleKeyFrameCollection. It creates a BindableType or
 * reuses a caller's, and MetadataBuilder_039 adds its entries. Only a newly created descriptor
 * gets a constructor, and no properties of this type are registered.
 */
#pragma warning disable 618 // obsolete warning
#pragma warning disable 414, 649 // unnecessary private field assignment
using __Microsoft_UI_Xaml_Media_Animation=Microsoft.UI.Xaml.Media.Animation;
namespace IxvoTia
{
	using System;
	/// <summary>
	/// Provides metadata for Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrameCollection
	/// </summary>
	internal static class MetadataBuilder_534
	{
		/// <summary>
		/// Parameterless form for a standalone description; it forwards null so that a new
		/// descriptor and its activator are made.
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
			// With a non-null parent, that same object is filled and returned rather than a new
			// one.
			var build = parent ?? new global::Uno.UI.DataBinding.BindableType(
				5,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrameCollection)
			);
			global::IxvoTia.MetadataBuilder_039.Build(build);
			if(parent is null)
			{
				build.AddActivator(CreateInstance);
			}
			return build;
		}
		/// <summary>
		/// Returns object so the method group fits what AddActivator accepts.
		/// </summary>
		private static object CreateInstance() => new Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrameCollection();
	}
}
