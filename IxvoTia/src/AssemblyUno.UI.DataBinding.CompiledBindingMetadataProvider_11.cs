/*
 * Describes PolyLineSegment for binding. Inherited members come from MetadataBuilder_459 on the
 * same instance, then the activator (only for a freshly created instance), then PointsProperty.
 * Passing a parent reuses that object instead of allocating one.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_490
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 6, type: typeof(global::Microsoft.UI.Xaml.Media.PolyLineSegment));
			// The base builder gets this instance as its parent, so it adds to it rather than
			// creating a second description.
			global::IxvoTia.MetadataBuilder_459.Build(bindableType);
			// Skipped when a caller provided the instance, so a PolyLineSegment constructor is
			// never attached to a description built for some other type.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PolyLineSegment.PointsProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PolyLineSegment();
		}
	}
}
