/*
 * Builds the binding metadata record for SplitOpenThemeAnimation. The record is either a new
 * BindableType for that type or one handed in by a derived type's builder, and it is filled in a
 * fixed order. MetadataBuilder_516 runs first on the same object. A constructor delegate is
 * attached only when this builder created the record, and then eleven dependency properties are
 * added. The parameterless Build passes default, which is null for this reference type, so it
 * always takes the create-new path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_579
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// With a non-null parent, every later step writes into the caller's record and no new
			// BindableType is made; the number and type given here are used only when parent is
			// null.
			var metadata = parent ?? new BindableType(
				22,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation)
			);

			// The base entries go in before this type's own properties, so they are already in the
			// record when the eleven adds below run.
			global::IxvoTia.MetadataBuilder_516.Build(metadata);

			// Skipped when a parent record is passed, so a derived type's record never receives a
			// delegate that constructs a SplitOpenThemeAnimation.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			// Each of the eleven lines hands a static dependency property field to AddProperty,
			// rather than the name-plus-getter form used for plain properties in the Storyboard
			// builder.
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ClosedLengthProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ClosedTargetNameProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ClosedTargetProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ContentTargetNameProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ContentTargetProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ContentTranslationDirectionProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.ContentTranslationOffsetProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.OffsetFromCenterProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.OpenedLengthProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.OpenedTargetNameProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation.OpenedTargetProperty);

			return metadata;
		}

		/// <summary>
		/// Returns object to fit the untyped activator delegate; each call makes a fresh instance
		/// with the parameterless constructor.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation();
	}

}
