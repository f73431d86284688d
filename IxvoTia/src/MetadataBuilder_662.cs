/*
 * Registers binding metadata for SeekableWaveformView. Build creates a BindableType when no parent
 * is given, adds MetadataBuilder_001's members and, in the standalone case, an activator. It then
 * adds a read-write progress property of type Double. The setter checks for null before unboxing,
 * since a null cannot become a double.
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
internal static class MetadataBuilder_662
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build() => Build(default);

	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static IBindableType Build(BindableType parent)
	{
		var builder = parent ?? new BindableType(122, typeof(global::IxvoTia.SeekableWaveformView));
		MetadataBuilder_001.Build(builder);
		if (parent == null)
		{
			builder.AddActivator(CreateInstance);
		}
		// progress is registered with both a getter and a setter. Each read boxes the current
		// double.
		builder.AddProperty("progress", typeof(global::System.Double), Getprogress, Setprogress);
		return builder;
	}

	private static object CreateInstance() => new global::IxvoTia.SeekableWaveformView();

	private static object Getprogress(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::IxvoTia.SeekableWaveformView)instance).progress;

	/// <summary>
	/// Ignores precedence. A null value leaves progress unchanged, and a boxed double such as 0.75
	/// is stored as 0.75. A boxed float 0.75f or int 1 throws InvalidCastException, because
	/// unboxing needs the exact Double type.
	/// </summary>
	private static void Setprogress(object instance, object value, DependencyPropertyValuePrecedences? precedence)
	{
		// Without this early return, unboxing null to double would throw NullReferenceException.
		if (value == null)
		{
			return;
		}
		((global::IxvoTia.SeekableWaveformView)instance).progress = (global::System.Double)value;
	}
}
