/*
 * Builds the binding description for PivotPanel. It reuses a passed BindableType or creates one,
 * and has MetadataBuilder_003.Build register onto that object first. It attaches a PivotPanel
 * activator only when it created the object. It then adds two read-only boolean snap-point
 * properties, each read through a typed getter at the bottom of the class.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace IxvoTia
{
	internal static class MetadataBuilder_424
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
			var bindableType = parent ?? new BindableType(113, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.PivotPanel));

			// The same object is passed on, so everything registered there and the two properties
			// added below accumulate on one BindableType, in that order.
			IxvoTia.MetadataBuilder_003.Build(bindableType);

			if (parent is null)
			{
				// Skipped when a caller supplied the parent, so that caller's activator is not
				// joined by one that builds PivotPanel.
				bindableType.AddActivator(CreateInstance);
			}

			// The setter argument is null, so bindings can read these two but never assign them;
			// the getters return the bool boxed as object.
			bindableType.AddProperty("AreHorizontalSnapPointsRegular", typeof(global::System.Boolean), GetAreHorizontalSnapPointsRegular, null);
			bindableType.AddProperty("AreVerticalSnapPointsRegular", typeof(global::System.Boolean), GetAreVerticalSnapPointsRegular, null);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.PivotPanel();
		}

		private static object GetAreHorizontalSnapPointsRegular(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// The cast throws InvalidCastException for any object that is not a PivotPanel;
			// precedence plays no part in the result.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.PivotPanel)instance).AreHorizontalSnapPointsRegular;
		}

		private static object GetAreVerticalSnapPointsRegular(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.PivotPanel)instance).AreVerticalSnapPointsRegular;
		}
	}
}
