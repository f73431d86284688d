/*
 * Describes CountryCodePicker to the binding layer. A new or passed-in BindableType first gets the
 * members MetadataBuilder_001 adds. For a fresh registration only, it then gets a constructor
 * delegate. Last come two read-only properties, regionCode as string and countryCode as int.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_719
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(123, typeof (CountryCodePicker));
			// Passing the same instance means the members added there and the two added below are
			// returned together as one type description.
			MetadataBuilder_001.Build(bindableType);

			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			// With no setter registered, regionCode can only be read through this metadata.
			bindableType.AddProperty("regionCode", typeof (string), GetregionCode, null);

			bindableType.AddProperty("countryCode", typeof (int), GetcountryCode, null);

			return bindableType;
		}

		private static object CreateInstance() => new CountryCodePicker();

		private static object GetregionCode(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((CountryCodePicker)instance).regionCode;

		/// <summary>
		/// The int is boxed on each read; a non-CountryCodePicker instance makes the cast throw
		/// InvalidCastException.
		/// </summary>
		private static object GetcountryCode(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((CountryCodePicker)instance).countryCode;
	}
}
