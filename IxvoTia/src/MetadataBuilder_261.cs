/*
 * Builds the descriptor for ListPickerFlyoutPresenter purely from MetadataBuilder_175, adding
 * nothing of its own.
 */
namespace IxvoTia;

internal static class MetadataBuilder_261
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// No activator is registered here even when parent is null, so this class adds no way to
		// create an instance.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(130,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ListPickerFlyoutPresenter)
		);
		// The base builder receives the descriptor as a non-null parent and writes its members
		// into it.
		MetadataBuilder_175.Build(bindableType);
		return bindableType;
	}
}
