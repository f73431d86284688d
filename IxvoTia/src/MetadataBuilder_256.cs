/*
 * Builds the binding descriptor for LinedFlowLayout by chaining base builders on one object.
 * MetadataBuilder_257 adds VirtualizingLayout's members and in turn calls MetadataBuilder_254 for
 * Layout's. Each of those receives a non-null parent, so neither registers an activator, and the
 * only activator on a fresh descriptor creates a LinedFlowLayout. Two read-only range properties
 * and six dependency properties follow.
 */
namespace IxvoTia;

internal static class MetadataBuilder_256
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(14,
			sourceType: typeof(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout)
		);
		// Runs before this type's own entries, so the inherited members are added to the
		// descriptor first.
		MetadataBuilder_257.Build(bindableType);
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		// RequestedRangeLength and RequestedRangeStartIndex are read through a LinedFlowLayout
		// cast and have no setter.
		bindableType.AddProperty("RequestedRangeLength", propertyType: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LinedFlowLayout)instance).RequestedRangeLength,
			setter: null);
		bindableType.AddProperty("RequestedRangeStartIndex", propertyType: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LinedFlowLayout)instance).RequestedRangeStartIndex,
			setter: null);
		// The remaining six entries are registered from their DependencyProperty fields, which
		// supply the name and type.
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.ActualLineHeightProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.ItemsJustificationProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.ItemsStretchProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.LineHeightProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.LineSpacingProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout.MinItemSpacingProperty);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.LinedFlowLayout();
}
