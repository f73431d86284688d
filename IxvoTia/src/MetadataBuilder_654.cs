/*
 * Registers binding metadata for ChatCell, the shared base used by MetadataBuilder_653 and
 * MetadataBuilder_657. Build creates a BindableType for ChatCell unless a derived builder supplies
 * one, adds the members from MetadataBuilder_001 to it, and registers a ChatCell activator only in
 * the standalone case. ChatCell itself contributes no properties.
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
internal static class MetadataBuilder_654
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(121, typeof(global::IxvoTia.ChatCell));
		// Each builder in a chain calls its base once, so along the chains shown here
		// MetadataBuilder_001's members are added once per BindableType.
		MetadataBuilder_001.Build(builder);
		if (parent == null)
		{
			// Skipped while MessageCell or AttachmentDeckCell metadata is being built, so that
			// their own activators are the ones registered.
			builder.AddActivator(CreateInstance);
		}
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.ChatCell();
}
