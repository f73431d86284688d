/*
 * Builds the binding descriptor for LayoutContext, creating it when no parent is given and
 * registering a parameterless activator in that case. It calls no base builder. It registers four
 * properties through getters that cast the instance to LayoutContext, and only LayoutState among
 * them gets a setter.
 */
namespace IxvoTia;

internal static class MetadataBuilder_255
{
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// With a non-null parent, the caller's descriptor is filled and returned instead of a new
		// one.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(7,
			sourceType: typeof(global::Microsoft.UI.Xaml.Controls.LayoutContext)
		);
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		// LayoutState is typed object, so the setter assigns the incoming value directly. The cast
		// in each delegate throws InvalidCastException if the instance is not a LayoutContext.
		bindableType.AddProperty("LayoutState", propertyType: typeof(object),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LayoutContext)instance).LayoutState,
			setter: static (instance, value, precedence) => ((global::Microsoft.UI.Xaml.Controls.LayoutContext)instance).LayoutState = value);
		// Indent and the two dispatcher entries have null setters and can only be read.
		bindableType.AddProperty("Indent", propertyType: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LayoutContext)instance).Indent,
			setter: null);
		bindableType.AddProperty("Dispatcher", propertyType: typeof(global::Windows.UI.Core.CoreDispatcher),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LayoutContext)instance).Dispatcher,
			setter: null);
		bindableType.AddProperty("DispatcherQueue", propertyType: typeof(global::Microsoft.UI.Dispatching.DispatcherQueue),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.LayoutContext)instance).DispatcherQueue,
			setter: null);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.LayoutContext();
}
