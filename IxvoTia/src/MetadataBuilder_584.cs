/*
 * Builds binding metadata for TimelineCollection, the declared type of the Children entry that the
 * Storyboard builder registers. It takes the caller's record or creates one and lets
 * MetadataBuilder_039 fill it. A constructor is attached only when the record was created here,
 * and no properties of its own are added.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_584
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.TimelineCollection
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.TimelineCollection
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				5,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.TimelineCollection)
			);

			global::IxvoTia.MetadataBuilder_039.Build(metadata);

			// With a parent record this is skipped, so only a record made here gets the
			// TimelineCollection constructor.
			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.TimelineCollection();
	}

}
