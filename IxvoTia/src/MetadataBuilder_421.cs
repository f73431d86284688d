/*
 * Describes NavigationViewItemPresenterTemplateSettings to the binding layer. Build either creates
 * a BindableType for the type or reuses one the caller passes in. On a newly created object it
 * registers a parameterless activator. It then adds two read-only dispatcher properties, read
 * through the typed getters at the bottom of the class, and two dependency properties. A
 * caller-supplied object gets the same properties but no activator.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Windows.UI.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_421
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build()
		{
			// Passing null makes the overload below create and own a fresh BindableType, so this
			// is the entry point when the type is described on its own.
			return Build(null);
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// A non-null parent is used as is, so the constructor arguments here only take effect
			// when this method creates the object.
			var bindableType = parent ?? new BindableType(7, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings));

			if (parent is null)
			{
				// The activator is attached only to an object this method created, so a caller
				// that passes its own parent keeps whatever activator it sets instead of one that
				// builds this type.
				bindableType.AddActivator(CreateInstance);
			}

			// These two are registered read-only: the setter is null, so bindings can read them
			// but never write them.
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings.IconWidthProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings.SmallerIconWidthProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings();
		}

		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// The cast throws InvalidCastException if instance is any other type; precedence is
			// ignored, and the value is read straight from the property.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings)instance).Dispatcher;
		}

		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings)instance).DispatcherQueue;
		}

	}
}
