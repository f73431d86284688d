/*
 * Builds the binding descriptor for Layout, which the VirtualizingLayout builder in
 * MetadataBuilder_257 uses as its base step. It calls no base builder of its own. Its descriptor
 * therefore holds only the activator and three read-only properties, read through getters that
 * cast to Layout.
 */
namespace IxvoTia;

internal static class MetadataBuilder_254
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// When MetadataBuilder_257 passes in its VirtualizingLayout descriptor, that object is
		// reused and no second descriptor is created.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(6,
			sourceType: typeof(global::Microsoft.UI.Xaml.Controls.Layout)
		);
		// Keeps a Layout activator off descriptors that belong to derived builders.
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		bindableType.AddProperty("IndexBasedLayoutOrientation", propertyType: typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation,
			setter: null);
		// Dispatcher and DispatcherQueue have null setters, so only reads are registered for them.
		bindableType.AddProperty("Dispatcher", propertyType: typeof(global::Windows.UI.Core.CoreDispatcher),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.Layout)instance).Dispatcher,
			setter: null);
		bindableType.AddProperty("DispatcherQueue", propertyType: typeof(global::Microsoft.UI.Dispatching.DispatcherQueue),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.Layout)instance).DispatcherQueue,
			setter: null);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.Layout();
}
