/*
 * Describes TriggerAction for Uno's data binding, without calling any other builder first. Build()
 * creates a descriptor and attaches a factory. Build(parent) adds to the caller's descriptor and
 * leaves its factory alone. Only the Dispatcher and DispatcherQueue properties are registered, and
 * each is read by casting the instance to TriggerAction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_048
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null);
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(5, typeof(global::Microsoft.UI.Xaml.TriggerAction));
            
			// The activator is tied to a newly created descriptor, so passing a parent never
			// installs a TriggerAction factory on it.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
            
			// Dispatcher and DispatcherQueue are read-only through this
			// metadata because their setters are null.
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
            
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
            

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.TriggerAction();

		}
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// The precedence argument is unused. An instance of another type throws
			// InvalidCastException, and a null instance throws when Dispatcher is read.
			var xinstance = (global::Microsoft.UI.Xaml.TriggerAction)instance;
			return xinstance.Dispatcher;

		}
		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// This uses the same cast as GetDispatcher, so both getters fail in the same way when
			// given the wrong instance type.
			var xinstance = (global::Microsoft.UI.Xaml.TriggerAction)instance;
			return xinstance.DispatcherQueue;

		}

	}
}
