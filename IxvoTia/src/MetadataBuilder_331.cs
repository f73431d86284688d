/*
 * Builds the binding metadata for SelectorBar. Build() creates a new type with a SelectorBar
 * activator, while Build(parent) only appends members to a type the caller owns.
 * MetadataBuilder_175.Build fills the type first, and then the Items and SelectedItem dependency
 * properties are added.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_331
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
			global::Uno.UI.DataBinding.BindableType type;

			// A null parent, as from Build(), creates the type from the numeric argument and
			// typeof(SelectorBar); otherwise the parent is reused.
			type = parent ?? new global::Uno.UI.DataBinding.BindableType(
				132, typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar));

			MetadataBuilder_175.Build(type);

			// Only a fresh type gets this factory; a supplied parent keeps the caller's.
			if(parent == null)
			{
				type.AddActivator(CreateInstance);
			}
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SelectorBar.ItemsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SelectorBar.SelectedItemProperty);

			return type;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.SelectorBar();
	}
}
