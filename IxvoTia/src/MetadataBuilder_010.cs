/*
 * Describes Span for binding. Base members come from MetadataBuilder_011, then an activator is
 * added for a standalone description, and then the Inlines property. MetadataBuilder_009 reuses
 * this builder, passing its own description, for InlineUIContainer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	internal static class MetadataBuilder_010
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				31//typeIndex: 31
				, sourceType: typeof (global::Microsoft.UI.Xaml.Documents.Span)
			);
			
			// Passing res down makes 011 and 012 add their members to this same object, not to a
			// separate description.
			global::IxvoTia.MetadataBuilder_011.Build(res);
			if (parent == null)
			{
				// Skipped when 009 passes its description, so an InlineUIContainer description
				// never creates a plain Span.
				res.AddActivator(CreateInstance);
			}
			res.AddProperty("Inlines", typeof(global::Microsoft.UI.Xaml.Documents.InlineCollection), GetInlines, SetInlines );
			return res;
		}
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Documents.Span();
		private static object GetInlines(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.Span) instance).Inlines;
		/// <summary>
		/// Inlines can be replaced as a whole. A null value passes through unchecked, and any other
		/// type throws InvalidCastException.
		/// </summary>
		private static void SetInlines(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.Span) instance).Inlines = (Microsoft.UI.Xaml.Documents.InlineCollection)value;
	}
}
