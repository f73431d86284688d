/*
 * Builds the binding metadata for SplitButton: Build() creates the type and its activator, and
 * Build(parent) appends to a caller-owned type without one. MetadataBuilder_177.Build, also used
 * by the ScrollViewer builder, is applied first. Then the Command, CommandParameter and Flyout
 * dependency properties are added.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_335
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
				138, typeof(global::Microsoft.UI.Xaml.Controls.SplitButton));

			// Called on the same object before the SplitButton members, so its entries come first.
			MetadataBuilder_177.Build(type);

			if(parent == null)
			{
				// Only for a type created here; a supplied parent keeps the caller's factory.
				type.AddActivator(CreateInstance);
			}
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SplitButton.CommandProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SplitButton.CommandParameterProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SplitButton.FlyoutProperty);

			return type;
		}

		/// <summary>
		/// Returns a new SplitButton on each call.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.SplitButton();
	}
}
