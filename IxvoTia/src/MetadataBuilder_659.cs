/*
 * Registers binding metadata for AttachmentImageView. Unlike the other attachment views, its base
 * members come from MetadataBuilder_026 rather than MetadataBuilder_001. After that, a read-write
 * corners property of type CornerRadius? is added to the same BindableType. No activator is
 * registered; the getter boxes the nullable and the setter unboxes whatever the binding supplies.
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
/* AttachmentImageView */
internal static class MetadataBuilder_659
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(125, typeof(global::IxvoTia.AttachmentImageView));
		// Runs before corners is added, so when a derived builder passes its own object, all
		// members accumulate on it in base-to-derived order.
		MetadataBuilder_026.Build(builder);
		builder.AddProperty("corners", typeof(global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>), Getcorners, Setcorners);
		return builder;
	}

	/// <summary>
	/// A corners without a value boxes to null, so readers see null rather than a default
	/// CornerRadius.
	/// </summary>
	private static object Getcorners(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentImageView)instance).corners;

	/// <summary>
	/// Null sets corners to null. A boxed value of another type throws InvalidCastException instead
	/// of being converted.
	/// </summary>
	private static void Setcorners(object instance, object value, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.AttachmentImageView)instance).corners = (global::System.Nullable<global::Microsoft.UI.Xaml.CornerRadius>)value;
}
