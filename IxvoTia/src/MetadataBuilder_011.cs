/*
 * Pass-through level for Inline. It creates or reuses the description and lets MetadataBuilder_012
 * add the TextElement members. It adds no members and no activator of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	internal static class MetadataBuilder_011
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// Index 30 is passed with Inline as the type, and it only takes effect on a direct
			// Build() call.
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				30//typeIndex: 30
				, sourceType: typeof (global::Microsoft.UI.Xaml.Documents.Inline)
			);
			
			// A description made through Build() here has no activator. It lists members, but no
			// instance can be created through it.
			global::IxvoTia.MetadataBuilder_012.Build(res);
			return res;
		}
	}
}
