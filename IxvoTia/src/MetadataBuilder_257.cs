/*
 * Builds the descriptor for VirtualizingLayout without adding any properties of its own. Every
 * member comes from MetadataBuilder_254, which fills in Layout's members.
 */
namespace IxvoTia;

internal static class MetadataBuilder_257
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// When MetadataBuilder_256 calls with a LinedFlowLayout descriptor, this reuses it and
		// passes it on, so the whole chain writes into one object.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(6,
			sourceType: typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout)
		);
		MetadataBuilder_254.Build(bindableType);
		// A VirtualizingLayout activator is added only when this builder created the descriptor.
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();
}
