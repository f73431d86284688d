/*
 * Registers O3CardItemView for binding with the members MetadataBuilder_001 adds plus one
 * read-only double property, textHeight. No activator is added, whether or not a parent is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_723
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (O3CardItemView));
			MetadataBuilder_001.Build(bindableType);

			// The null setter makes textHeight read-only through this metadata.
			bindableType.AddProperty("textHeight", typeof (double), GettextHeight, null);

			return bindableType;
		}

		/// <summary>
		/// The double is boxed on each call, so repeated reads return separate objects of equal
		/// value; precedence is ignored.
		/// </summary>
		private static object GettextHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((O3CardItemView)instance).textHeight;
	}
}
