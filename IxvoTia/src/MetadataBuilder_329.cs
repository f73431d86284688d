/*
 * Builds the data-binding metadata that describes ScrollView: a BindableType carrying a factory
 * and the members a binding may read. Build() starts a fresh description, while Build(parent) lets
 * a caller hand in a type it already owns so that the same object collects entries from several
 * builders. MetadataBuilder_175.Build is applied to that object first. This class then adds its
 * activator (only for a fresh type), twelve plain properties backed by the getter methods below,
 * and the ScrollView dependency properties. CreateInstance and the getters are reached only
 * through the delegates handed to AddActivator and AddProperty.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_329
	{
		/// <summary>
		/// Parameterless entry point: passing null makes the other overload create a new ScrollView
		/// type and register its activator.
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

			// With parent null, as from Build(), a new BindableType is made from the numeric
			// argument and typeof(ScrollView); with a parent given, that object is reused and
			// nothing is created.
			type = parent ?? new global::Uno.UI.DataBinding.BindableType(
				164, typeof(global::Microsoft.UI.Xaml.Controls.ScrollView));

			// Runs on the same object before anything is added here, so its entries are registered
			// ahead of this class's own.
			MetadataBuilder_175.Build(type);

			// Skipped when a caller passed its own type, so only the caller decides which factory
			// the shared type gets.
			if(parent == null)
			{
				type.AddActivator(CreateInstance);
			}
			// These twelve properties get a getter delegate and a null setter, so through this
			// metadata they can be read but not assigned. Each getter casts the instance and boxes
			// the value; for example, a HorizontalOffset of 120.5 comes back as a boxed double.
			type.AddProperty("CurrentAnchor", typeof(global::Microsoft.UI.Xaml.UIElement), GetCurrentAnchor, null);
			type.AddProperty("ExpressionAnimationSources", typeof(global::Microsoft.UI.Composition.CompositionPropertySet), GetExpressionAnimationSources, null);
			type.AddProperty("HorizontalOffset", typeof(double), GetHorizontalOffset, null);
			type.AddProperty("VerticalOffset", typeof(double), GetVerticalOffset, null);
			type.AddProperty("ZoomFactor", typeof(float), GetZoomFactor, null);
			type.AddProperty("ExtentWidth", typeof(double), GetExtentWidth, null);
			type.AddProperty("ExtentHeight", typeof(double), GetExtentHeight, null);
			type.AddProperty("ViewportWidth", typeof(double), GetViewportWidth, null);
			type.AddProperty("ViewportHeight", typeof(double), GetViewportHeight, null);
			type.AddProperty("ScrollableWidth", typeof(double), GetScrollableWidth, null);
			type.AddProperty("ScrollableHeight", typeof(double), GetScrollableHeight, null);
			type.AddProperty("State", typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState), GetState, null);
			// From here on, ScrollView DependencyProperty objects are passed in directly rather
			// than delegates, so no getter or setter for them is written in this class.
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ComputedHorizontalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ComputedHorizontalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ComputedVerticalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ComputedVerticalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ContentProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ContentOrientationProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.HorizontalAnchorRatioProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.HorizontalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.HorizontalScrollChainModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.HorizontalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.HorizontalScrollRailModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.IgnoredInputKindsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.MaxZoomFactorProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.MinZoomFactorProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ScrollPresenterProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.VerticalAnchorRatioProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.VerticalScrollBarVisibilityProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.VerticalScrollChainModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.VerticalScrollModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.VerticalScrollRailModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ZoomChainModeProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.ScrollView.ZoomModeProperty);

			// This is the parent object when one was passed, otherwise the newly built type.
			return type;
		}

		/// <summary>
		/// Registered only for a fresh type; each call returns a new ScrollView from its
		/// parameterless constructor.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ScrollView();

		/// <summary>
		/// Every getter here ignores the precedence argument. An instance that is not a ScrollView
		/// makes the cast throw InvalidCastException, and a null instance throws
		/// NullReferenceException.
		/// </summary>
		private static object GetCurrentAnchor(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).CurrentAnchor;
		private static object GetExpressionAnimationSources(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ExpressionAnimationSources;
		private static object GetHorizontalOffset(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).HorizontalOffset;
		private static object GetVerticalOffset(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).VerticalOffset;
		private static object GetZoomFactor(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ZoomFactor;
		private static object GetExtentWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ExtentWidth;
		private static object GetExtentHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ExtentHeight;
		private static object GetViewportWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ViewportWidth;
		private static object GetViewportHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ViewportHeight;
		private static object GetScrollableWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ScrollableWidth;
		private static object GetScrollableHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).ScrollableHeight;
		/// <summary>
		/// The ScrollingInteractionState enum value is boxed into object, like the double and float
		/// values above.
		/// </summary>
		private static object GetState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).State;
	}
}
