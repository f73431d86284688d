/*
 * Describes PathFigureCollection for binding. It adds only what MetadataBuilder_039 registers on
 * the same instance, plus a parameterless activator when Build created the instance. No members of
 * its own are added.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_485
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(arity: 5, type: typeof(global::Microsoft.UI.Xaml.Media.PathFigureCollection));
			// All non-activator entries come from this call, so changes to MetadataBuilder_039
			// change what binding sees on this collection.
			global::IxvoTia.MetadataBuilder_039.Build(bindableType);
			// For a caller-supplied instance, nothing is added here beyond the base entries.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PathFigureCollection();
		}
	}
}
