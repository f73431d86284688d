/*
 * Builds binding metadata for SuppressNavigationTransitionInfo, which adds no properties of its
 * own. The record comes from the caller or is created new, and MetadataBuilder_520 fills it. A
 * constructor delegate is attached only when no parent record was passed. The result therefore
 * holds just what MetadataBuilder_520 adds, plus the activator on the create-new path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_581
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				5,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo)
			);

			global::IxvoTia.MetadataBuilder_520.Build(metadata);

			// When called with a derived type's record, this skip keeps a
			// SuppressNavigationTransitionInfo constructor out of that record.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo();
	}

}
