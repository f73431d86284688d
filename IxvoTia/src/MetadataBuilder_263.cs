/*
 * Builds the descriptor for ListViewHeaderItem by letting MetadataBuilder_231 fill in the
 * inherited members. It then adds a ListViewHeaderItem activator if this call created the
 * descriptor, and adds no properties.
 */
namespace IxvoTia;

internal static class MetadataBuilder_263
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// When a derived builder supplies a parent, that object is reused and returned, and this
		// class adds no activator to it.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(135,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ListViewHeaderItem)
		);
		MetadataBuilder_231.Build(bindableType);
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ListViewHeaderItem();
}
