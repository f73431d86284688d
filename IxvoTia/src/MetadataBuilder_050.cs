/*
 * Describes VisualStateGroup for Uno's data binding. Build() makes a new descriptor with a
 * factory, and Build(parent) adds the same entries to the caller's descriptor without one.
 * CurrentState, Name, Dispatcher and DispatcherQueue are exposed through getters with null
 * setters, so they are read-only here. States and Transitions are registered from their dependency
 * properties. Each getter casts the instance to VisualStateGroup and ignores precedence.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_050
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.VisualStateGroup));
            
			// This is guarded so that a supplied parent keeps its own factory instead of getting
			// one that builds a VisualStateGroup.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
            
			bindableType.AddProperty("CurrentState", typeof(global::Microsoft.UI.Xaml.VisualState), GetCurrentState, null);
            
			bindableType.AddProperty("Name", typeof(string), GetName, null);
            
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
            
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
            
			// States and Transitions have no accessor methods in this file. The dependency
			// property objects are handed to AddProperty as they are.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.VisualStateGroup.StatesProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.VisualStateGroup.TransitionsProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.VisualStateGroup();

		}
		private static object GetCurrentState(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualStateGroup)instance;
			// Returns whatever CurrentState holds, including null. An instance of the wrong type
			// throws InvalidCastException.
			return xinstance.CurrentState;

		}
		private static object GetName(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualStateGroup)instance;
			return xinstance.Name;

		}
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualStateGroup)instance;
			return xinstance.Dispatcher;

		}
		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualStateGroup)instance;
			return xinstance.DispatcherQueue;

		}

	}
}
