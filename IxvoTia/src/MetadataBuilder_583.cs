/*
 * Builds binding metadata for SwipeHintThemeAnimation. The caller's record is reused or a new one
 * is created, and MetadataBuilder_516 is run on it first. A constructor delegate is attached only
 * for a freshly created record, and TargetName plus the two To offset dependency properties are
 * added last. It mirrors the SwipeBack builder, except that the offsets registered are the To pair
 * rather than the From pair.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_583
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// A non-null parent wins, so the number and type given here apply only to a record
			// created by this call.
			var metadata = parent ?? new BindableType(
				14,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation)
			);

			global::IxvoTia.MetadataBuilder_516.Build(metadata);

			// Skipped for a caller's record, so only a record made here carries the
			// SwipeHintThemeAnimation constructor.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation.TargetNameProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation.ToHorizontalOffsetProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation.ToVerticalOffsetProperty);

			return metadata;
		}

		/// <summary>
		/// Each call returns a new instance; the return type is object to match the activator
		/// delegate.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation();
	}

}
