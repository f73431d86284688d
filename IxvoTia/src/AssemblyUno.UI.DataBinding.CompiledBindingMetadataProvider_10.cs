/*
 * Describes PolyBezierSegment for binding. It reuses MetadataBuilder_459 for inherited members,
 * registers a parameterless activator when it owns the instance, and then adds PointsProperty.
 * Build() yields a standalone description, while a non-null parent lets another builder fill its
 * own instance through the same steps.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_489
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 6, type: typeof(global::Microsoft.UI.Xaml.Media.PolyBezierSegment));
			// Runs first on the same instance, so the entries MetadataBuilder_459 adds come before
			// this type's own property.
			global::IxvoTia.MetadataBuilder_459.Build(bindableType);
			// The constructor is registered only when this call created the instance. A caller
			// that passes its own instance supplies the activator for its own type.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PolyBezierSegment.PointsProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PolyBezierSegment();
		}
	}
}
