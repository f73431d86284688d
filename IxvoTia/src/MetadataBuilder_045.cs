/*
 * Describes SetterBaseCollection to Uno's data binding. Build() creates a new BindableType, lets
 * MetadataBuilder_039 add its entries to that same object, attaches a factory, and exposes
 * IsSealed as a read-only property. Build(parent) instead fills in a descriptor the caller already
 * owns and adds no factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_045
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
			// A null parent creates a new descriptor. Otherwise the caller's descriptor is filled
			// in place and returned.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(6, typeof(global::Microsoft.UI.Xaml.SetterBaseCollection));
			MetadataBuilder_039.Build(bindableType);
			// Only a newly created descriptor gets this activator, so a descriptor passed in by a
			// caller keeps whatever factory its owner set.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty("IsSealed", typeof(bool), GetIsSealed, null);
			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.SetterBaseCollection();

		}
		private static object GetIsSealed(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// A null instance, or an instance of another type, throws an exception here. The
			// precedence argument is ignored.
			var xinstance = (global::Microsoft.UI.Xaml.SetterBaseCollection)instance;
			return xinstance.IsSealed;

		}
	}
}
