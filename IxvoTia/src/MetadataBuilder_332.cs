/*
 * Builds the binding metadata for SelectorBarItem in the shared pattern: Build() produces a fresh
 * type, and Build(parent) appends members to a caller's type. MetadataBuilder_245.Build is run on
 * the type before the Icon and Text dependency properties are added. Only a fresh type receives
 * the SelectorBarItem activator.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_332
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

			type = parent ?? new global::Uno.UI.DataBinding.BindableType(
				134, typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem));

			// Runs on the same object first, so its entries are added before Icon and Text.
			MetadataBuilder_245.Build(type);

			if(parent == null)
			{
				// Skipped when the caller supplied the type, leaving its factory choice to that
				// caller.
				type.AddActivator(CreateInstance);
			}
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SelectorBarItem.IconProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SelectorBarItem.TextProperty);

			return type;
		}

		/// <summary>
		/// Returns a new SelectorBarItem on each call.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.SelectorBarItem();
	}
}
