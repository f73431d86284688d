/*
 * Describes ItemsWrapGrid for Uno's data-binding engine. Build either creates a new BindableType
 * for it or fills one passed in by a builder for a derived type. MetadataBuilder_003 first adds
 * the inherited members to that same object. The creation delegate is then added only when this
 * call owns the object. Last come five read-only CLR properties, read through cast getters, and
 * eight dependency properties.
 */
namespace IxvoTia;

internal static class MetadataBuilder_253
{
	/// <summary>
	/// Entry point for describing ItemsWrapGrid itself. Passing null makes the other overload
	/// create the descriptor and register the activator.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
	internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
	[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
	internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
	{
		// A non-null parent is filled in place and returned, so every member added below lands on
		// the caller's descriptor.
		var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(124,
			type: typeof(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)
		);
		MetadataBuilder_003.Build(bindableType);
		// Skipped when called for a derived type, so a derived type's descriptor never gets an
		// activator from here that would create a plain ItemsWrapGrid.
		if (parent is null)
		{
			bindableType.AddActivator(CreateInstance);
		}
		// Each getter casts the instance to ItemsWrapGrid, so these entries only work on that type
		// or its subclasses. A null setter registers no way to write the value.
		bindableType.AddProperty("FirstCacheIndex", type: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)instance).FirstCacheIndex,
			setter: null);
		bindableType.AddProperty("FirstVisibleIndex", type: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)instance).FirstVisibleIndex,
			setter: null);
		bindableType.AddProperty("LastCacheIndex", type: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)instance).LastCacheIndex,
			setter: null);
		bindableType.AddProperty("LastVisibleIndex", type: typeof(int),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)instance).LastVisibleIndex,
			setter: null);
		bindableType.AddProperty("ScrollingDirection", type: typeof(global::Microsoft.UI.Xaml.Controls.PanelScrollingDirection),
			getter: static (instance, precedence) => ((global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid)instance).ScrollingDirection,
			setter: null);
		// Dependency properties are registered by their DependencyProperty objects, which carry
		// their own name and type, instead of by a name and delegates.
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.CacheLengthProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.AreStickyGroupHeadersEnabledProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.GroupHeaderPlacementProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.GroupPaddingProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.ItemHeightProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.ItemWidthProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.OrientationProperty);
		bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid.MaximumRowsOrColumnsProperty);
		return bindableType;
	}

	private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ItemsWrapGrid();
}
