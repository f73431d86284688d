/*
 * Builds the data-binding description of Style. Build() makes a new BindableType with a factory,
 * and Build(parent) adds the same six properties to a caller's descriptor without one. No other
 * builder is called, so the descriptor holds only what is added here. TargetType and BasedOn get
 * both a getter and a setter. Setters, IsSealed, Dispatcher and DispatcherQueue get only a getter,
 * so binding can read them but not assign them. Each accessor casts the untyped instance to Style
 * and ignores the precedence argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_047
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.Style));
            
			// This is skipped when a parent is given, so the caller's own factory is not replaced
			// by one that creates a Style.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
            
			bindableType.AddProperty("TargetType", typeof(global::System.Type), GetTargetType, SetTargetType);
            
			bindableType.AddProperty("BasedOn", typeof(global::Microsoft.UI.Xaml.Style), GetBasedOn, SetBasedOn);
            
			// Only a getter is given, so the collection reference itself cannot be replaced
			// through this descriptor.
			bindableType.AddProperty("Setters", typeof(global::Microsoft.UI.Xaml.SetterBaseCollection), GetSetters, null);
            
			bindableType.AddProperty("IsSealed", typeof(bool), GetIsSealed, null);
            
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
            
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
            

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Style();

		}
		private static object GetTargetType(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// Casting an instance that is not a Style throws InvalidCastException. A null instance
			// throws when the property is read.
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.TargetType;

		}
		private static void SetTargetType(object instance, object value, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			// A value that is not a Type throws InvalidCastException. A null value passes through
			// the cast and is assigned as null.
			xinstance.TargetType = (global::System.Type)value;

		}
		private static object GetBasedOn(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.BasedOn;

		}
		private static void SetBasedOn(object instance, object value, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			// This follows the same rule as SetTargetType: a value that is not a Style throws, and
			// null is assigned as null.
			xinstance.BasedOn = (global::Microsoft.UI.Xaml.Style)value;

		}
		private static object GetSetters(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.Setters;

		}
		private static object GetIsSealed(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.IsSealed;

		}
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.Dispatcher;

		}
		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			var xinstance = (global::Microsoft.UI.Xaml.Style)instance;
			return xinstance.DispatcherQueue;

		}

	}
}
