/*
 * Builds the binding descriptor for ListBox on top of the members MetadataBuilder_203 fills in for
 * its base type. It then adds a ListBox activator for fresh descriptors, a read-only SelectedItems
 * list and two dependency properties.
 */
namespace IxvoTia;

internal static class MetadataBuilder_258
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// A parent from a derived builder is reused, so the ListBox entries below are added to
		// that descriptor.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(153,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ListBox)
		);
		MetadataBuilder_203.Build(bindableType);
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		// SelectedItems is exposed as IList<object> with no setter: the getter returns the
		// control's list, and no delegate exists to replace it.
		bindableType.AddProperty("SelectedItems", type: typeof(global::System.Collections.Generic.IList<object>),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ListBox)instance).SelectedItems,
			setter: null);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListBox.SelectionModeProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListBox.SingleSelectionFollowsFocusProperty);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ListBox();
}
