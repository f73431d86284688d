/*
 * Registers binding metadata for CompactAudioPlayerView. Build creates the BindableType when
 * called without a parent and adds MetadataBuilder_001's members to it. In that case it also
 * registers a parameterless activator. The type contributes no bindable properties of its own.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;
using global::System.Runtime.CompilerServices;
using global::Uno.Xaml;
using global::Uno.UI.DataBinding;
using global::Uno.UI.Xaml;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Data;
using global::Microsoft.UI.Xaml.Media;
using global::Microsoft.UI;
using global::Microsoft.UI.Xaml.Media;
using global::Microsoft.UI.Xaml.Media.Imaging;
using global::Microsoft.UI.Xaml.Media.Imaging;

#pragma warning disable 612 // 'member' is obsolete
#pragma warning disable 618 // 'member' is obsolete
#pragma warning disable 169 // The private field '{name}' is never used.
#pragma warning disable CS0105 // The using directive for 'IxvoTia' appeared previously in this namespace.

namespace IxvoTia;
/* CompactAudioPlayerView */
internal static class MetadataBuilder_661
{
	/// <summary>
	/// Standalone entry point. The resulting object includes the activator because default makes
	/// the parent null.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(121, typeof(global::IxvoTia.CompactAudioPlayerView));
		MetadataBuilder_001.Build(builder);
		// When a derived builder passes its object, the activator is left to that builder so that
		// it creates its own type.
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		return builder;
	}

	/// <summary>
	/// Activator the metadata uses to create instances. It relies on CompactAudioPlayerView keeping
	/// a parameterless constructor accessible from this class.
	/// </summary>
	private static object CreateInstance() => new global::IxvoTia.CompactAudioPlayerView();
}
