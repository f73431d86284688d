/*
 * Describes PathGeometry for binding. MetadataBuilder_469 fills the inherited members into the
 * instance first, then an activator is added when the instance was created here. FillRuleProperty
 * and FiguresProperty follow in that order. Build() gives a standalone description, and
 * Build(parent) extends a caller's.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_486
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 9, type: typeof(global::Microsoft.UI.Xaml.Media.PathGeometry));
			// The same instance is passed, so the base builder appends to it and does not allocate
			// a separate one.
			global::IxvoTia.MetadataBuilder_469.Build(bindableType);
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Both come straight from dependency property fields, so no local getters are needed.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathGeometry.FillRuleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathGeometry.FiguresProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PathGeometry();
		}
	}
}
