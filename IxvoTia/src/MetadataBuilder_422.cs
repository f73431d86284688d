/*
 * Builds the binding description for PivotHeaderItem. It reuses a passed BindableType or creates
 * one, then hands that same object to MetadataBuilder_177.Build. Only when it created the object
 * itself does it attach an activator that constructs PivotHeaderItem. It registers no properties
 * of its own.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace IxvoTia
{
	internal static class MetadataBuilder_422
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build()
		{
			return Build(null);
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(135, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderItem));

			// The same object is handed on, so whatever is registered there and the activator
			// added below end up on one BindableType, with that call made first.
			IxvoTia.MetadataBuilder_177.Build(bindableType);

			if (parent is null)
			{
				// Skipped when a caller supplied the parent, so a caller's own activator is not
				// paired with one that builds PivotHeaderItem.
				bindableType.AddActivator(CreateInstance);
			}

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderItem();
		}
	}
}
