/*
 * Registers binding metadata for AssistantHeaderView. Build either takes a BindableType handed in
 * by a derived type's builder or creates a fresh one for AssistantHeaderView. It then lets
 * MetadataBuilder_001 add the inherited members to that same object, and attaches a parameterless
 * activator only when it created the object. The type adds no properties of its own, so the result
 * holds only what MetadataBuilder_001 adds plus, when standalone, the activator.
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
/* AssistantHeaderView */
internal static class MetadataBuilder_651
{
	/// <summary>
	/// Standalone entry point: passing default (null) as the parent makes Build create, fill and
	/// own a new BindableType.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(121, typeof(global::IxvoTia.AssistantHeaderView));
		MetadataBuilder_001.Build(builder);
		// Only the builder that created the object adds an activator. When a parent was supplied,
		// the calling builder registers one for its own, more derived type.
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.AssistantHeaderView();
}
