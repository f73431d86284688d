/*
 * Builds the binding description for PivotHeaderPanel. It reuses a passed BindableType or creates
 * one, then passes that same object to MetadataBuilder_029.Build. Only when it created the object
 * itself does it attach an activator that constructs PivotHeaderPanel. No properties are added
 * here.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace IxvoTia
{
	internal static class MetadataBuilder_423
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
			var bindableType = parent ?? new BindableType(111, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderPanel));

			// The same object is passed on, so registrations made there and the activator below
			// share one BindableType, and that call runs before the activator is added.
			IxvoTia.MetadataBuilder_029.Build(bindableType);

			if (parent is null)
			{
				// Runs only for an object created above; a caller-supplied parent gets no
				// PivotHeaderPanel activator from here.
				bindableType.AddActivator(CreateInstance);
			}

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderPanel();
		}
	}
}
