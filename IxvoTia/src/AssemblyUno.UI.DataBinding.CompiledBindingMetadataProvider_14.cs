/*
 * Describes RadialGradientBrush for binding. MetadataBuilder_456 fills the inherited members on
 * the same instance, an activator is added when this call created the instance, and then eight
 * brush members are registered. GradientStops goes in by name with a getter and no setter. The
 * other seven come straight from dependency property fields. A caller passing its own instance
 * gets the same properties but no RadialGradientBrush activator.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_493
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(parent: null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026",
			Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111",
			Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 18, type: typeof(global::Microsoft.UI.Xaml.Media.RadialGradientBrush));
			// The instance goes in as parent, so MetadataBuilder_456 adds to it instead of
			// building a separate description.
			global::IxvoTia.MetadataBuilder_456.Build(bindableType);
			// Only true for Build() or Build(null), so a derived builder reusing this method keeps
			// its own activator choice.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// The setter is null, so binding can read the collection but cannot assign a new one.
			// The seven AddProperty calls below take SpreadMethod, MappingMode, Center, RadiusX,
			// RadiusY, GradientOrigin and InterpolationSpace from their dependency property
			// fields.
			bindableType.AddProperty(name: "GradientStops", type: typeof(global::Windows.Foundation.Collections.IObservableVector<global::Microsoft.UI.Xaml.Media.GradientStop>), getter: GetGradientStops, setter: null);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.SpreadMethodProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.MappingModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.CenterProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusXProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusYProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientOriginProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.RadialGradientBrush.InterpolationSpaceProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.RadialGradientBrush();

			// Ignores precedence and casts, so an instance of another type throws
			// InvalidCastException.
			static object GetGradientStops(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
				=> ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientStops;
		}
	}
}
