/*
 * Registers CreditPackSelect for binding with two read-only properties, pack of type
 * IxvoTia.CreditPack and the bool isSelected. Both are added after the members MetadataBuilder_001
 * supplies, and no activator is registered.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_725
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(123, typeof (CreditPackSelect));
			MetadataBuilder_001.Build(bindableType);

			// The declared type is CreditPack, while Getpack hands back whatever the pack member
			// holds, typed as object, null included.
			bindableType.AddProperty("pack", typeof (IxvoTia.CreditPack), Getpack, null);

			bindableType.AddProperty("isSelected", typeof (bool), GetisSelected, null);

			return bindableType;
		}

		/// <summary>
		/// Reads the instance directly and ignores precedence; the cast throws InvalidCastException
		/// for any other type.
		/// </summary>
		private static object Getpack(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((CreditPackSelect)instance).pack;

		/// <summary>
		/// The bool is boxed on each read.
		/// </summary>
		private static object GetisSelected(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((CreditPackSelect)instance).isSelected;
	}
}
