/*
 * Describes QuadraticBezierSegment for binding. MetadataBuilder_459 first adds the inherited
 * members to the instance, then an activator is added when this call owns the instance.
 * Point1Property and Point2Property follow. With a non-null parent, the same steps run on the
 * caller's object and no activator is added.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_492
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 7, type: typeof(global::Microsoft.UI.Xaml.Media.QuadraticBezierSegment));
			// Must run before the own properties so the shared instance is filled base-first.
			global::IxvoTia.MetadataBuilder_459.Build(bindableType);
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Registered straight from the dependency property fields, in this order: Point1 then
			// Point2.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.QuadraticBezierSegment.Point1Property);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.QuadraticBezierSegment.Point2Property);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.QuadraticBezierSegment();
		}
	}
}
