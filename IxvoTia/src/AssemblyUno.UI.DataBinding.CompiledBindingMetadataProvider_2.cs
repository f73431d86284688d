/*
 * Describes Matrix3DProjection for binding on top of the Projection description.
 * MetadataBuilder_481 adds Dispatcher and DispatcherQueue to the same instance, then the activator
 * is added for a freshly created instance, then ProjectionMatrixProperty. Through Build(), the
 * result holds three properties and one activator.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_480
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(estimatedPropertySize: 6, sourceType: typeof(global::Microsoft.UI.Xaml.Media.Matrix3DProjection));
			// With a non-null parent, MetadataBuilder_481 adds only its two dispatcher entries and
			// returns, adding no activator of its own.
			global::IxvoTia.MetadataBuilder_481.Build(bindableType);
			// Registered here because MetadataBuilder_481 never adds one, so this is the only
			// activator on a standalone Matrix3DProjection description.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.Matrix3DProjection.ProjectionMatrixProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.Matrix3DProjection();
		}
	}
}
