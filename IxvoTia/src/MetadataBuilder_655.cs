/*
 * Registers binding metadata for AttachmentAudioCardView with one read-write property, corners, of
 * type CornerRadius?. Build creates the BindableType when no parent is given, adds
 * MetadataBuilder_001's members, then adds the corners getter and setter. Unlike the cell
 * builders, it never calls AddActivator, so the resulting metadata carries no way to construct an
 * AttachmentAudioCardView.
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
/* AttachmentAudioCardView */
internal static class MetadataBuilder_655
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		// The parent check affects only object creation here. With no activator step, a supplied
		// parent and a fresh object are filled identically.
		var builder = parent ?? new BindableType(122, typeof(global::IxvoTia.AttachmentAudioCardView));
		MetadataBuilder_001.Build(builder);
		builder.AddProperty("corners", typeof(global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>), Getcorners, Setcorners);
		return builder;
	}

	private static object Getcorners(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentAudioCardView)instance).corners;

	/// <summary>
	/// A null value unboxes to an empty CornerRadius?, so setting null sets corners to null instead
	/// of throwing. A boxed CornerRadius unboxes into the nullable, while a value of any other type
	/// throws InvalidCastException.
	/// </summary>
	private static void Setcorners(object instance, object value, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentAudioCardView)instance).corners = (global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>)value;
}
