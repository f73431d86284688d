/*
 * Builds the descriptor for ListView by passing it to MetadataBuilder_229. It then adds a ListView
 * activator when it created the descriptor, and it registers no properties of its own.
 */
namespace IxvoTia;

internal static class MetadataBuilder_262
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// A parent from a derived builder is reused as is, and the ListView activator below is
		// skipped for it.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(176,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ListView)
		);
		MetadataBuilder_229.Build(bindableType);
		// Only the call that created the descriptor registers an activator.
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ListView();
}
