/*
 * Registers AdditionalSetupItemView for binding with the members MetadataBuilder_001 adds and one
 * read-only property, fittingSize, typed as Windows.Foundation.Size. No activator is registered.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_733
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (AdditionalSetupItemView));
			MetadataBuilder_001.Build(bindableType);

			// The property type is the Size struct; with a null setter, bindings can read
			// fittingSize but cannot assign it.
			bindableType.AddProperty("fittingSize", typeof (global::Windows.Foundation.Size), GetfittingSize, null);

			return bindableType;
		}

		/// <summary>
		/// Size is a value type, so each read boxes a fresh copy and changing that copy does not
		/// change the view; precedence is ignored.
		/// </summary>
		private static object GetfittingSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((AdditionalSetupItemView)instance).fittingSize;
	}
}
