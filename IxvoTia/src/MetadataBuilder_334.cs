/*
 * Builds the binding metadata for Slider. Build() makes a new type from the numeric argument and
 * typeof(Slider) and gives it a Slider activator; Build(parent) reuses the caller's type and adds
 * no activator. MetadataBuilder_307.Build is applied to the type first, so its entries come before
 * the twelve Slider dependency properties added here. These cover the header, ticks, snapping,
 * orientation and the thumb tool tip.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_334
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
				147, typeof(global::Microsoft.UI.Xaml.Controls.Slider));

			// Receives the same type object, and calling it before the additions below keeps its
			// entries first, as in the other builders of this pattern.
			MetadataBuilder_307.Build(type);

			if(parent == null)
			{
				// Added only when this method created the type, so a caller's type never gets a
				// Slider factory from here.
				type.AddActivator(CreateInstance);
			}
			// These are registered as DependencyProperty objects, so no getter or setter methods
			// for them exist in this class.
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.IsTrackerEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.HeaderProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.HeaderTemplateProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.IntermediateValueProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.IsDirectionReversedProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.IsThumbToolTipEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.OrientationProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.SnapsToProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.StepFrequencyProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.ThumbToolTipValueConverterProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.TickFrequencyProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.Slider.TickPlacementProperty);

			return type;
		}

		/// <summary>
		/// Each call creates a new Slider; it is reached only through the activator added for a
		/// fresh type.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.Slider();
	}
}
