/*
 * Registers DaltaliaButton for binding with the members MetadataBuilder_001 adds and one read-only
 * double property, fittingWidth. No activator is registered.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_726
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (DaltaliaButton));
			MetadataBuilder_001.Build(bindableType);

			// No setter is registered for fittingWidth, so it can be read through this metadata
			// but not written.
			bindableType.AddProperty("fittingWidth", typeof (double), GetfittingWidth, null);

			return bindableType;
		}

		/// <summary>
		/// Boxes the double and ignores precedence; an instance of another type makes the cast
		/// throw InvalidCastException.
		/// </summary>
		private static object GetfittingWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((DaltaliaButton)instance).fittingWidth;
	}
}
