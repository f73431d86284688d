/*
 * Builds the binding description for RepeatButton. It reuses a passed BindableType or creates one,
 * and lets MetadataBuilder_180.Build register onto that object first. A RepeatButton activator is
 * attached only when this method created the object. It then adds the Delay and Interval
 * dependency properties.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace IxvoTia
{
	internal static class MetadataBuilder_425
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
			var bindableType = parent ?? new BindableType(142, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.RepeatButton));

			// The same object is handed on, so the registrations made there and the two properties
			// added below end up together on one BindableType.
			IxvoTia.MetadataBuilder_180.Build(bindableType);

			if (parent is null)
			{
				// Only an object created here gets this activator; a caller-supplied parent is
				// left with whatever activator the caller sets.
				bindableType.AddActivator(CreateInstance);
			}

			// Registered from their DependencyProperty fields rather than by name with getter
			// delegates, so this class needs no accessor methods for them.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.RepeatButton.DelayProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.RepeatButton.IntervalProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.RepeatButton();
		}
	}
}
