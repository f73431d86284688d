/*
 * Describes StateTrigger for Uno's data binding. MetadataBuilder_035 fills the shared BindableType
 * first. This builder then adds a factory, but only when it created the descriptor itself,
 * followed by the IsActive dependency property. Passing a parent extends that object in place
 * instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	internal static class MetadataBuilder_046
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(6, typeof(global::Microsoft.UI.Xaml.StateTrigger));
			// This runs before this file's own registrations, so its entries are added to the same
			// descriptor earlier.
			MetadataBuilder_035.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
            
			// The property is registered from the dependency property object, so no getter or
			// setter is written in this file.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.StateTrigger.IsActiveProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.StateTrigger();

		}
	}
}
