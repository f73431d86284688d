/*
 * Gives Uno's data binding a description of VisualState. The descriptor is either created by
 * Build() or supplied by the caller, and it receives a factory only in the first case. It then
 * gets Name, Setters, StateTriggers, Dispatcher and DispatcherQueue through getter functions, and
 * Storyboard through its dependency property. The getters cast the untyped instance to VisualState
 * and ignore precedence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_049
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.VisualState));
            
			// A caller that passes a parent keeps its own factory. Only a new descriptor gets one
			// that creates a VisualState.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
            
			// Every accessor pair here is read-only (Name's setter is internal in Uno 7).
			bindableType.AddProperty("Name", typeof(string), GetName, null);
            
			bindableType.AddProperty("Setters", typeof(global::Microsoft.UI.Xaml.SetterBaseCollection), GetSetters, null);
            
			// The declared type is IList of StateTriggerBase. The getter returns the list object
			// itself, and with no setter the list cannot be swapped for another through this
			// descriptor.
			bindableType.AddProperty("StateTriggers", typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.StateTriggerBase>), GetStateTriggers, null);
            
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
            
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
            
			// Storyboard is the only property registered from a dependency property object, so no
			// accessor for it is written in this file.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.VisualState.StoryboardProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.VisualState();

		}
		private static object GetName(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualState)instance;
			// A null instance throws when Name is read. An instance of another type throws
			// InvalidCastException at the cast.
			return xinstance.Name;

		}
		private static object GetSetters(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualState)instance;
			return xinstance.Setters;

		}
		private static object GetStateTriggers(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualState)instance;
			return xinstance.StateTriggers;

		}
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualState)instance;
			return xinstance.Dispatcher;

		}
		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.VisualState)instance;
			return xinstance.DispatcherQueue;

		}

	}
}
