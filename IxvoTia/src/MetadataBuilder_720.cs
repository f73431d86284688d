/*
 * Registers DigitView for binding with a constructor delegate and one property, digit. Unlike most
 * properties in these builders, digit has both a getter and a setter. The members from
 * MetadataBuilder_001 are added to the same BindableType first.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_720
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (DigitView));
			MetadataBuilder_001.Build(bindableType);

			// The activator is skipped when a caller supplies the instance, so DigitView's
			// constructor is not put onto another type's registration.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			bindableType.AddProperty("digit", typeof (string), Getdigit, Setdigit);

			return bindableType;
		}

		private static object CreateInstance() => new DigitView();

		private static object Getdigit(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((DigitView)instance).digit;

		/// <summary>
		/// The cast to string lets null through, so binding null clears digit; a value of any other
		/// type makes the cast throw InvalidCastException.
		/// </summary>
		private static void Setdigit(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((DigitView)instance).digit = (string)value;
	}
}
