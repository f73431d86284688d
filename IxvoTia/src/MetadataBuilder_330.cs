/*
 * Builds the data-binding metadata for ScrollViewer in the same pattern: Build() makes a new type,
 * and Build(parent) fills one that a caller already owns. MetadataBuilder_177.Build is applied to
 * the type first. This class then adds a ScrollViewer activator (fresh type only), two
 * delegate-backed properties and the ScrollViewer dependency properties. CurrentAnchor is
 * read-only here, but ShouldReportNegativeOffsets has both a getter and a setter, making it the
 * one member in this file that can be assigned through delegates written in this class.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_330
	{
		/// <summary>
		/// Forwards null so the full path runs, creating the type and adding its activator.
		/// </summary>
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

			// For example, Build() yields a new type from the numeric argument and
			// typeof(ScrollViewer), while Build(existing) reuses existing and creates nothing.
			type = parent ?? new global::Uno.UI.DataBinding.BindableType(
				177, typeof(global::Microsoft.UI.Xaml.Controls.ScrollViewer));

			// Called on the same object before any member below, so its entries are added first.
			MetadataBuilder_177.Build(type);

			// Skipped for a supplied parent, so only the caller sets the factory of the shared
			// type.
			if(parent == null)
			{
				type.AddActivator(CreateInstance);
			}
			// The null setter means CurrentAnchor can be read through this metadata but not
			// written.
			type.AddProperty("CurrentAnchor", typeof(global::Microsoft.UI.Xaml.UIElement), GetCurrentAnchor, null);
			// Registered with both delegates, so a binding can read and write this flag.
			type.AddProperty("ShouldReportNegativeOffsets", typeof(bool), GetShouldReportNegativeOffsets, SetShouldReportNegativeOffsets);
			// The remaining entries pass DependencyProperty objects directly instead of delegates.
			// Offsets, extents and viewport sizes appear here as dependency properties, whereas
			// the ScrollView builder exposes them through getter methods.
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.CanContentRenderOutsideBoundsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsDeferredScrollingEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsHorizontalRailEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsHorizontalScrollChainingEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsScrollInertiaEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsVerticalRailEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsVerticalScrollChainingEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsZoomChainingEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.IsZoomInertiaEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.LeftHeaderProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ReduceViewportForCoreInputViewOcclusionsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.TopHeaderProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.TopLeftHeaderProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ZoomSnapPointsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ZoomSnapPointsTypeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalAnchorRatioProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalAnchorRatioProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.BringIntoViewOnFocusChangeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ZoomModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.MinZoomFactorProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.MaxZoomFactorProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ZoomFactorProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalSnapPointsTypeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalSnapPointsAlignmentProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalSnapPointsTypeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalSnapPointsAlignmentProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ExtentHeightProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ExtentWidthProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ViewportHeightProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ViewportWidthProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ComputedHorizontalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ComputedVerticalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ScrollableHeightProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.ScrollableWidthProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.VerticalOffsetProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollViewer.HorizontalOffsetProperty);

			// This is the same object as parent when one was given.
			return type;
		}

		/// <summary>
		/// Each call yields a new ScrollViewer; it is used only when this builder created the type.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ScrollViewer();

		/// <summary>
		/// The precedence argument is ignored, and a non-ScrollViewer instance makes the cast throw
		/// InvalidCastException.
		/// </summary>
		private static object GetCurrentAnchor(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollViewer)instance).CurrentAnchor;
		private static object GetShouldReportNegativeOffsets(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollViewer)instance).ShouldReportNegativeOffsets;
		/// <summary>
		/// A null value is dropped, leaving the flag unchanged; for example, a call with null
		/// leaves a true flag true. A value that is not a bool throws InvalidCastException on
		/// unboxing, and precedence is ignored.
		/// </summary>
		private static void SetShouldReportNegativeOffsets(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) { ((global::Microsoft.UI.Xaml.Controls.ScrollViewer)instance).ShouldReportNegativeOffsets = (bool)value; } }
	}
}
