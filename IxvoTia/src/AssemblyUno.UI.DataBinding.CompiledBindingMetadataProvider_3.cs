/*
 * Describes MatrixTransform for binding. Inherited members come from MetadataBuilder_464 on the
 * same instance, then a parameterless activator when Build created the instance, then
 * MatrixProperty. A caller can pass its own BindableType to have these steps applied to it without
 * the MatrixTransform activator.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_482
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 7, type: typeof(global::Microsoft.UI.Xaml.Media.MatrixTransform));
			// Filling base members first keeps the instance ordered from base to derived.
			global::IxvoTia.MetadataBuilder_464.Build(bindableType);
			// When parent is non-null, the caller owns the instance and its activator, so none is
			// added here.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.MatrixTransform.MatrixProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.MatrixTransform();
		}
	}
}
