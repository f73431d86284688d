/*
 * Describes Acheron.InlineUIContainer for binding. It builds on the Span description from
 * MetadataBuilder_010 and adds a readable and writable Child property.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	internal static class MetadataBuilder_009
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// Here the type is passed as sourceType. The index 32 and this type are used only when
			// no parent description is given.
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				32//typeIndex: 32
				, sourceType: typeof (global::Acheron.InlineUIContainer)
			);
			
			// The chain 010, then 011, then 012 fills res with Span, Inline and TextElement
			// members before Child is added.
			global::IxvoTia.MetadataBuilder_010.Build(res);
			if (parent == null)
			{
				// Since 010 receives res, the Span activator is skipped, so this is the only
				// activator on the result.
				res.AddActivator(CreateInstance);
			}
			res.AddProperty("Child", typeof(global::Microsoft.UI.Xaml.UIElement), GetChild, SetChild );
			return res;
		}
		private static object CreateInstance() => new global::Acheron.InlineUIContainer();
		private static object GetChild(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.InlineUIContainer) instance).Child;
		/// <summary>
		/// The cast has no null check: null is stored, and a value that is not a UIElement throws
		/// InvalidCastException.
		/// </summary>
		private static void SetChild(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.InlineUIContainer) instance).Child = (Microsoft.UI.Xaml.UIElement)value;
	}
}
