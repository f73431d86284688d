/*
 * Builds the binding description for ScrollPresenter. It reuses a passed BindableType or creates
 * one, has MetadataBuilder_004.Build register onto it first, and attaches a ScrollPresenter
 * activator only when it created the object. It then registers a long set of plain CLR properties
 * by name, each with a typed type and a getter from the bottom of the class. Most of these are
 * read-only; the two scroll controllers also have setters. The dependency properties come last,
 * taken from their static fields. Every accessor casts the untyped instance to ScrollPresenter
 * before touching the property.
 */
#pragma warning disable 105 // Using directives in this file might produce unexpected results. To have the expected behavior, move the "using" directives outside the IxvoTia namespace.

using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Generic;

namespace IxvoTia
{
	internal static class MetadataBuilder_427
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build()
		{
			// Passing null makes the overload below create the BindableType and attach the
			// activator, which is what a standalone description of ScrollPresenter needs.
			return Build(null);
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Only when parent is null does this method create the object; a passed-in parent is
			// used unchanged, and the arguments here have no effect on it.
			var bindableType = parent ?? new BindableType(142, typeof (global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter));

			// The same object is handed on before anything else, so what is registered there comes
			// first and this file's properties are added after it on one BindableType.
			IxvoTia.MetadataBuilder_004.Build(bindableType);

			if (parent is null)
			{
				// An object supplied by a caller gets no ScrollPresenter activator from here, so
				// the caller's own activator is not competing with this one.
				bindableType.AddActivator(CreateInstance);
			}

			// Each name-based entry pairs a string with a declared type and a getter; bindings
			// look properties up by that string, and a null setter leaves the property read-only.
			bindableType.AddProperty("ExpressionAnimationSources", typeof(global::Microsoft.UI.Composition.CompositionPropertySet), GetExpressionAnimationSources, null);
			bindableType.AddProperty("HorizontalOffset", typeof(global::System.Double), GetHorizontalOffset, null);
			bindableType.AddProperty("VerticalOffset", typeof(global::System.Double), GetVerticalOffset, null);
			// ZoomFactor is declared as Single while the offsets and sizes are Double, so the
			// declared type matches the float that GetZoomFactor boxes.
			bindableType.AddProperty("ZoomFactor", typeof(global::System.Single), GetZoomFactor, null);
			bindableType.AddProperty("ExtentWidth", typeof(global::System.Double), GetExtentWidth, null);
			bindableType.AddProperty("ExtentHeight", typeof(global::System.Double), GetExtentHeight, null);
			bindableType.AddProperty("ViewportWidth", typeof(global::System.Double), GetViewportWidth, null);
			bindableType.AddProperty("ViewportHeight", typeof(global::System.Double), GetViewportHeight, null);
			bindableType.AddProperty("ScrollableWidth", typeof(global::System.Double), GetScrollableWidth, null);
			bindableType.AddProperty("ScrollableHeight", typeof(global::System.Double), GetScrollableHeight, null);
			// The two scroll controller entries are the only name-based ones here with a setter,
			// so bindings can assign an IScrollController to them.
			bindableType.AddProperty("HorizontalScrollController", typeof(global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController), GetHorizontalScrollController, SetHorizontalScrollController);
			bindableType.AddProperty("VerticalScrollController", typeof(global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController), GetVerticalScrollController, SetVerticalScrollController);
			bindableType.AddProperty("State", typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState), GetState, null);
			// The snap point lists have no setter, so a binding cannot replace the list reference
			// through this entry; it only reads what the getter returns.
			bindableType.AddProperty("HorizontalSnapPoints", typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.Primitives.ScrollSnapPointBase>), GetHorizontalSnapPoints, null);
			bindableType.AddProperty("VerticalSnapPoints", typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.Primitives.ScrollSnapPointBase>), GetVerticalSnapPoints, null);
			bindableType.AddProperty("ZoomSnapPoints", typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.Primitives.ZoomSnapPointBase>), GetZoomSnapPoints, null);
			bindableType.AddProperty("CurrentAnchor", typeof(global::Microsoft.UI.Xaml.UIElement), GetCurrentAnchor, null);
			// From here on every entry is a dependency property passed by its static field, so no
			// accessor method in this class backs them.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.BackgroundProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ContentProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ContentOrientationProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.HorizontalScrollChainModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.VerticalScrollChainModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.HorizontalScrollRailModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.VerticalScrollRailModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.HorizontalScrollModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.VerticalScrollModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ComputedHorizontalScrollModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ComputedVerticalScrollModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ZoomChainModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.ZoomModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.IgnoredInputKindsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.MinZoomFactorProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.MaxZoomFactorProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.HorizontalAnchorRatioProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.VerticalAnchorRatioProperty);

			return bindableType;
		}

		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter();
		}

		/// <summary>
		/// Every getter has the same shape: cast instance to ScrollPresenter, which throws
		/// InvalidCastException for any other object, read the property and ignore precedence.
		/// </summary>
		private static object GetExpressionAnimationSources(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ExpressionAnimationSources;
		}

		private static object GetHorizontalOffset(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// The double is boxed on return because the delegate's return type is object.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).HorizontalOffset;
		}

		private static object GetVerticalOffset(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).VerticalOffset;
		}

		private static object GetZoomFactor(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// Boxed as float, matching the Single declared at registration; a consumer that
			// unboxes it as double would get InvalidCastException.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ZoomFactor;
		}

		private static object GetExtentWidth(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ExtentWidth;
		}

		private static object GetExtentHeight(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ExtentHeight;
		}

		private static object GetViewportWidth(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ViewportWidth;
		}

		private static object GetViewportHeight(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ViewportHeight;
		}

		private static object GetScrollableWidth(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ScrollableWidth;
		}

		private static object GetScrollableHeight(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ScrollableHeight;
		}

		private static object GetHorizontalScrollController(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).HorizontalScrollController;
		}

		/// <summary>
		/// The value is cast to IScrollController. Null passes the cast and is assigned. Any object
		/// that does not implement the interface throws InvalidCastException before the assignment
		/// happens.
		/// </summary>
		private static void SetHorizontalScrollController(object instance, object value, DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).HorizontalScrollController = (global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController)value;
		}

		private static object GetVerticalScrollController(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).VerticalScrollController;
		}

		/// <summary>
		/// Same null and cast behavior as the horizontal setter, applied to the vertical
		/// controller.
		/// </summary>
		private static void SetVerticalScrollController(object instance, object value, DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).VerticalScrollController = (global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController)value;
		}

		private static object GetState(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// State is an enum and comes back boxed as ScrollingInteractionState.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).State;
		}

		private static object GetHorizontalSnapPoints(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// Returns the list object itself, typed as IList, so any change a consumer makes acts
			// on whatever the property handed back.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).HorizontalSnapPoints;
		}

		private static object GetVerticalSnapPoints(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).VerticalSnapPoints;
		}

		private static object GetZoomSnapPoints(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).ZoomSnapPoints;
		}

		private static object GetCurrentAnchor(object instance, DependencyPropertyValuePrecedences? precedence)
		{
			// CurrentAnchor is declared as UIElement at registration; the getter returns it with
			// no check or conversion beyond the instance cast.
			return ((global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter)instance).CurrentAnchor;
		}
	}
}
