/*
 * Registers binding metadata for AttachmentVideoView. A BindableType, created here only when no
 * parent is passed, gets MetadataBuilder_001's members and then a read-write corners property of
 * type CornerRadius?. No activator is registered, so the metadata describes members but cannot
 * construct an AttachmentVideoView. The accessors cast the instance to AttachmentVideoView and
 * ignore the precedence argument.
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
/* AttachmentVideoView */
internal static class MetadataBuilder_660
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		// With a supplied parent the object is reused as is, and the AttachmentVideoView type
		// given to the constructor is not applied to it.
		var builder = parent ?? new BindableType(122, typeof(global::IxvoTia.AttachmentVideoView));
		MetadataBuilder_001.Build(builder);
		// Both accessors are supplied, so bindings can both read and assign corners through this
		// metadata.
		builder.AddProperty("corners", typeof(global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>), Getcorners, Setcorners);
		return builder;
	}

	private static object Getcorners(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentVideoView)instance).corners;

	/// <summary>
	/// Null is accepted and stored as an empty nullable. A boxed int such as 4 throws
	/// InvalidCastException, because unboxing needs the exact CornerRadius type.
	/// </summary>
	private static void Setcorners(object instance, object value, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentVideoView)instance).corners = (global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>)value;
}
