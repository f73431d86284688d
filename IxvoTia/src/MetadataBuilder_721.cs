/*
 * Registers ValidateField for binding. It adds the members MetadataBuilder_001 supplies, a
 * constructor delegate when no parent is given, and a read-only string property, code.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_721
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (ValidateField));
			MetadataBuilder_001.Build(bindableType);

			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			// Passing null as the setter means a binding can read code but has no path to write it
			// through this entry.
			bindableType.AddProperty("code", typeof (string), Getcode, null);

			return bindableType;
		}

		private static object CreateInstance() => new ValidateField();

		/// <summary>
		/// Returns the string as it is, null included; precedence is not consulted.
		/// </summary>
		private static object Getcode(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((ValidateField)instance).code;
	}
}
