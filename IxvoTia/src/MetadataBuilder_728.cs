/*
 * Registers PlanSelect for binding with two read-only bool properties, isSelected and isEnabled.
 * Both are added after the members MetadataBuilder_001 supplies, and no activator is registered.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_728
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(123, typeof (PlanSelect));
			MetadataBuilder_001.Build(bindableType);

			// Neither property gets a setter, so bindings can read them only.
			bindableType.AddProperty("isSelected", typeof (bool), GetisSelected, null);

			bindableType.AddProperty("isEnabled", typeof (bool), GetisEnabled, null);

			return bindableType;
		}

		/// <summary>
		/// Boxes the bool and ignores precedence; the cast throws InvalidCastException for an
		/// instance that is not a PlanSelect.
		/// </summary>
		private static object GetisSelected(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((PlanSelect)instance).isSelected;

		/// <summary>
		/// Reads isEnabled from the instance cast to PlanSelect, boxed the same way as isSelected.
		/// </summary>
		private static object GetisEnabled(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((PlanSelect)instance).isEnabled;
	}
}
