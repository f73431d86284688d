/*
 * Registers binding metadata for AttachmentFileView with a single read-write corners property of
 * type CornerRadius?. Build creates the BindableType when no parent is given, adds
 * MetadataBuilder_001's members and then corners. No activator is registered, so this metadata
 * cannot create an AttachmentFileView itself.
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
/* AttachmentFileView */
internal static class MetadataBuilder_658
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(122, typeof(global::IxvoTia.AttachmentFileView));
		MetadataBuilder_001.Build(builder);
		// Unlike the cell builders, a real setter is passed here, so bindings can write corners as
		// well as read it.
		builder.AddProperty("corners", typeof(global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>), Getcorners, Setcorners);
		return builder;
	}

	/// <summary>
	/// Returns the nullable boxed: a corners without a value comes back as a null object, and a set
	/// value as a boxed CornerRadius.
	/// </summary>
	private static object Getcorners(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentFileView)instance).corners;

	/// <summary>
	/// Unboxing to CornerRadius? accepts null, which sets corners to null, or a boxed CornerRadius.
	/// Any other boxed type, such as a double 4.0, throws InvalidCastException.
	/// </summary>
	private static void Setcorners(object instance, object value, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentFileView)instance).corners = (global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>)value;
}
