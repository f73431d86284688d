/*
 * Describes PlaneProjection for binding. MetadataBuilder_481 first fills the shared instance, then
 * an activator is added when Build created the instance, and then thirteen dependency properties
 * are registered straight from their fields. Through Build() the description ends with fifteen
 * properties: the two dispatcher entries plus the thirteen below. Passing a parent applies the
 * same properties to the caller's object without the PlaneProjection activator.
 */
namespace IxvoTia
{
	/// <summary>
	/// Builds PlaneProjection on top of Projection, so Dispatcher and DispatcherQueue
	/// come from MetadataBuilder_481.
	/// </summary>
	internal static class MetadataBuilder_488
	{
		/// <summary>
		/// The parameterless overload passes null, which makes the other overload allocate the
		/// PlaneProjection instance and register its constructor.
		/// </summary>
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(estimatedPropertySize: 18, sourceType: typeof(global::Microsoft.UI.Xaml.Media.PlaneProjection));
			// With a non-null parent, MetadataBuilder_481 only adds the two dispatcher entries and
			// returns, so this builder remains the sole source of an activator.
			global::IxvoTia.MetadataBuilder_481.Build(bindableType);
			// MetadataBuilder_481 never registers an activator, so this branch is the only one on
			// a standalone PlaneProjection description.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// The properties go in as groups of three: center of rotation, global offset, then
			// local offset, each X, Y and Z.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.CenterOfRotationXProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.CenterOfRotationYProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.CenterOfRotationZProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.GlobalOffsetXProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.GlobalOffsetYProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.GlobalOffsetZProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.LocalOffsetXProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.LocalOffsetYProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.LocalOffsetZProperty);
			// This is PlaneProjection's own ProjectionMatrixProperty field, distinct from the one
			// the Matrix3DProjection builder registers.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.ProjectionMatrixProperty);
			// The rotation angles close the list, again in X, Y, Z order.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.RotationXProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.RotationYProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PlaneProjection.RotationZProperty);
			return bindableType;

			// Registered only through the parent-null branch above.
			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PlaneProjection();
		}
	}
}
