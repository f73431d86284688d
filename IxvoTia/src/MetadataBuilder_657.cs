/*
 * Registers binding metadata for AttachmentDeckCell. Build creates the BindableType when no parent
 * is given and passes it to MetadataBuilder_654, so ChatCell's members (and, through it,
 * MetadataBuilder_001's) are added first. It attaches an AttachmentDeckCell activator only in the
 * standalone case, then adds seven read-only properties. The chain skips MetadataBuilder_653, so
 * none of MessageCell's properties reach this type, and bubblePosition is registered here on its
 * own with a getter that reads AttachmentDeckCell. Each getter casts the instance, ignores
 * precedence and boxes the value.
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
internal static class MetadataBuilder_657
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(128, typeof(global::IxvoTia.AttachmentDeckCell));
		// Base-first order means the seven properties below are added to an object that already
		// holds the ChatCell-level members.
		MetadataBuilder_654.Build(builder);
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		// All seven pass default as the setter, so bindings can read these values but not assign
		// them through this metadata.
		builder.AddProperty("attachments", typeof(global::System.Collections.Generic.List<global::IxvoTia.Attachment>), Getattachments, default);
		// Alignment is a type nested inside AttachmentDeckCell, so its full name is qualified
		// through the cell class.
		builder.AddProperty("alignment", typeof(global::IxvoTia.AttachmentDeckCell.Alignment), Getalignment, default);
		builder.AddProperty("bubblePosition", typeof(global::IxvoTia.BubblePosition), GetbubblePosition, default);
		// frontCardSize is a Windows.Foundation.Size struct, so GetfrontCardSize boxes a copy on
		// each read.
		builder.AddProperty("frontCardSize", typeof(global::Windows.Foundation.Size), GetfrontCardSize, default);
		builder.AddProperty("frontView", typeof(global::Microsoft.UI.Xaml.UIElement), GetfrontView, default);
		// frontCardView is declared as Acheron.AEView while frontView is declared as UIElement.
		// The declared type is what the binding metadata records, separately from the runtime
		// object the getter returns.
		builder.AddProperty("frontCardView", typeof(global::Acheron.AEView), GetfrontCardView, default);
		builder.AddProperty("frontRotation", typeof(global::System.Double), GetfrontRotation, default);
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.AttachmentDeckCell();

	private static object Getattachments(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).attachments;

	private static object Getalignment(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).alignment;

	private static object GetbubblePosition(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).bubblePosition;

	private static object GetfrontCardSize(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).frontCardSize;

	private static object GetfrontView(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).frontView;

	private static object GetfrontCardView(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).frontCardView;

	private static object GetfrontRotation(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentDeckCell)instance).frontRotation;
}
