/*
 * Describes PathSegmentCollection for binding, following the same pattern as the
 * PathFigureCollection builder. MetadataBuilder_039 supplies every member entry on the shared
 * instance, and a parameterless activator is added only when this call allocated it.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_487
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 5, type: typeof(global::Microsoft.UI.Xaml.Media.PathSegmentCollection));
			// This is the only source of member entries for this type, since no AddProperty call
			// follows.
			global::IxvoTia.MetadataBuilder_039.Build(bindableType);
			// Skipped when parent is non-null, so the caller's own activator is not joined by a
			// PathSegmentCollection one.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PathSegmentCollection();
		}
	}
}
