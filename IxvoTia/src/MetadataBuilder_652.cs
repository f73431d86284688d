/*
 * Registers binding metadata for AssistantMessageCell. Build reuses a BindableType passed in by a
 * derived builder or creates one, then hands it to MetadataBuilder_653. That builder in turn
 * gathers members from MetadataBuilder_654 and MetadataBuilder_001, so all inherited members land
 * in the same object before this type's own read-only isCallVisible property is added. The
 * activator is attached only when this call created the object.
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
internal static class MetadataBuilder_652
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(127, typeof(global::IxvoTia.AssistantMessageCell));
		// Called before adding isCallVisible so that the whole chain's members and this type's
		// member end up on one BindableType.
		MetadataBuilder_653.Build(builder);
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		// Passing default as the setter leaves isCallVisible readable but not writable through
		// this metadata.
		builder.AddProperty("isCallVisible", typeof(bool), GetisCallVisible, default);
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.AssistantMessageCell();

	/// <summary>
	/// Ignores precedence and returns the bool boxed. An instance that is not an
	/// AssistantMessageCell makes the cast throw InvalidCastException.
	/// </summary>
	private static object GetisCallVisible(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AssistantMessageCell)instance).isCallVisible;
}
