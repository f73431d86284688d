/*
 * Registers binding metadata for MessageCell, which sits in the middle of a chain:
 * MetadataBuilder_652 passes its own BindableType here, and this builder forwards the object to
 * MetadataBuilder_654 before adding five read-only properties. Called on its own, Build creates
 * the BindableType for MessageCell and adds an activator. Called from a derived builder, it only
 * contributes members. Each getter casts the instance to MessageCell and boxes the member's value,
 * ignoring the precedence argument.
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
internal static class MetadataBuilder_653
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(126, typeof(global::IxvoTia.MessageCell));
		// Runs first so the members from MetadataBuilder_654 and MetadataBuilder_001 are already
		// on the object when the MessageCell properties are added.
		MetadataBuilder_654.Build(builder);
		// Skipped when called from MetadataBuilder_652, which adds an AssistantMessageCell
		// activator instead.
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		// All five pass default as the setter, so bindings through this metadata can only read
		// these values.
		builder.AddProperty("bubblePosition", typeof(global::IxvoTia.BubblePosition), GetbubblePosition, default);
		builder.AddProperty("isShowingReply", typeof(bool), GetisShowingReply, default);
		builder.AddProperty("bubbleSide", typeof(BubblePositionHelper.Side), GetbubbleSide, default);
		builder.AddProperty("bubblePadH", typeof(global::System.Double), GetbubblePadH, default);
		builder.AddProperty("bubblePadV", typeof(global::System.Double), GetbubblePadV, default);
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.MessageCell();

	/// <summary>
	/// Reads the member at call time, so each binding read sees the current value rather than one
	/// captured at registration.
	/// </summary>
	private static object GetbubblePosition(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.MessageCell)instance).bubblePosition;

	private static object GetisShowingReply(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.MessageCell)instance).isShowingReply;

	private static object GetbubbleSide(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.MessageCell)instance).bubbleSide;

	private static object GetbubblePadH(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.MessageCell)instance).bubblePadH;

	private static object GetbubblePadV(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.MessageCell)instance).bubblePadV;
}
