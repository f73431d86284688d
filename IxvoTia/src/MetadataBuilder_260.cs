/*
 * Builds the binding descriptor for ListPickerFlyout. MetadataBuilder_215 first adds the base
 * type's members, then a ListPickerFlyout activator is added for fresh descriptors. A read-only
 * SelectedItems entry follows, along with eight dependency properties covering display, item
 * source, template and selection.
 */
namespace IxvoTia;

internal static class MetadataBuilder_260
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// Given a non-null parent, the entries below are added to it and it is returned.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(30,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout)
		);
		MetadataBuilder_215.Build(bindableType);
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		// The getter casts to ListPickerFlyout and returns its SelectedItems value. With a null
		// setter, no delegate exists to replace that list.
		bindableType.AddProperty("SelectedItems", type: typeof(global::System.Collections.Generic.IList<object>),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ListPickerFlyout)instance).SelectedItems,
			setter: null);
		// SelectedIndex, SelectedItem, SelectedValue and the rest reach the binding system through
		// their DependencyProperty objects rather than through getter and setter delegates.
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.DisplayMemberPathProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.ItemTemplateProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.ItemsSourceProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.SelectedIndexProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.SelectedItemProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.SelectedValuePathProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.SelectedValueProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ListPickerFlyout.SelectionModeProperty);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ListPickerFlyout();
}
