/*
 * Builds the binding description of OrientedVirtualizingPanel: an activator and eleven properties.
 * Each property is backed by a static getter that casts the boxed instance to the panel, and three
 * of them also have a setter. Build(parent) is called by Build() here and also by the
 * VirtualizingStackPanel and WrapGrid builders, which pass their own BindableType so these members
 * join theirs. MetadataBuilder_375 runs first on the same object, bringing in
 * ItemContainerGenerator and whatever MetadataBuilder_003 contributes.
 */
using System;
using System.Collections.Concurrent;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{
	internal static partial class MetadataBuilder_377
	{
		/// <summary>
		/// Calling with a null parent makes the overload create the BindableType and register the
		/// OrientedVirtualizingPanel activator.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			global::Uno.UI.DataBinding.BindableType bindableType;
			bindableType = Build(parent: null);

			return bindableType;
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			static global::System.Object CreateInstance() =>
				new global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel();
			// The snap-point flags are exposed read-only. Like every getter here, this one ignores
			// precedence and boxes the bool result.
			static global::System.Object GetAreHorizontalSnapPointsRegular(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).AreHorizontalSnapPointsRegular;
	
			static global::System.Object GetAreVerticalSnapPointsRegular(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).AreVerticalSnapPointsRegular;
	
			// CanHorizontallyScroll and CanVerticallyScroll are the only bool properties here that
			// also take a setter.
			static global::System.Object GetCanHorizontallyScroll(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).CanHorizontallyScroll;
			static void SetCanHorizontallyScroll(global::System.Object instance, global::System.Object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				// A null value leaves CanHorizontallyScroll untouched, because unboxing null to
				// bool would throw NullReferenceException. A boxed value of any other type still
				// throws InvalidCastException.
				if (value != null)
				{
					((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).CanHorizontallyScroll = (bool)value;
				}
			}

			static global::System.Object GetCanVerticallyScroll(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).CanVerticallyScroll;
			static void SetCanVerticallyScroll(global::System.Object instance, global::System.Object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				// This uses the same null guard as the horizontal setter, for the same unboxing
				// reason.
				if (value != null)
				{
					((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).CanVerticallyScroll = (bool)value;
				}
			}

			// The extent, offset and viewport values are double and get no setter, so binding can
			// read them but cannot assign them.
			static global::System.Object GetExtentHeight(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ExtentHeight;
	
			static global::System.Object GetExtentWidth(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ExtentWidth;
	
			static global::System.Object GetHorizontalOffset(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).HorizontalOffset;
	
			// ScrollOwner is typed object, so the getter returns it as it is, with no conversion.
			static global::System.Object GetScrollOwner(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ScrollOwner;
			// Unlike the bool setters, this one has no null guard, so assigning null replaces the
			// current scroll owner.
			static void SetScrollOwner(global::System.Object instance, global::System.Object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ScrollOwner = value;
			}

			static global::System.Object GetVerticalOffset(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).VerticalOffset;
	
			static global::System.Object GetViewportHeight(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ViewportHeight;
	
			static global::System.Object GetViewportWidth(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel)instance).ViewportWidth;

			global::Uno.UI.DataBinding.BindableType bindableType;
			// A supplied parent is reused, so a derived type's builder collects these members on
			// its own object.
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                123, typeof(global::Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel));
			// This runs before the activator and property registrations, so VirtualizingPanel's
			// members come before this panel's on the shared object.
			MetadataBuilder_375.Build(parent: bindableType);
			// This step is skipped when MetadataBuilder_376 or MetadataBuilder_379 passes its
			// object in. Their own activators, added after this call returns, are the ones that
			// construct the derived panel.
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Eight of the eleven entries pass setter: null and so are read-only. The three that
			// pass setters use the setter functions defined above.
			bindableType.AddProperty(property: "AreHorizontalSnapPointsRegular", propertyType: typeof(bool), getter: GetAreHorizontalSnapPointsRegular, setter: null);
			bindableType.AddProperty(property: "AreVerticalSnapPointsRegular", propertyType: typeof(bool), getter: GetAreVerticalSnapPointsRegular, setter: null);
			bindableType.AddProperty(property: "CanHorizontallyScroll", propertyType: typeof(bool), getter: GetCanHorizontallyScroll, setter: SetCanHorizontallyScroll);
			bindableType.AddProperty(property: "CanVerticallyScroll", propertyType: typeof(bool), getter: GetCanVerticallyScroll, setter: SetCanVerticallyScroll);
			bindableType.AddProperty(property: "ExtentHeight", propertyType: typeof(double), getter: GetExtentHeight, setter: null);
			bindableType.AddProperty(property: "ExtentWidth", propertyType: typeof(double), getter: GetExtentWidth, setter: null);
			bindableType.AddProperty(property: "HorizontalOffset", propertyType: typeof(double), getter: GetHorizontalOffset, setter: null);
			// ScrollOwner is registered with typeof(object) as its property type, matching its
			// untyped getter and setter.
			bindableType.AddProperty(property: "ScrollOwner", propertyType: typeof(object), getter: GetScrollOwner, setter: SetScrollOwner);
			bindableType.AddProperty(property: "VerticalOffset", propertyType: typeof(double), getter: GetVerticalOffset, setter: null);
			bindableType.AddProperty(property: "ViewportHeight", propertyType: typeof(double), getter: GetViewportHeight, setter: null);
			bindableType.AddProperty(property: "ViewportWidth", propertyType: typeof(double), getter: GetViewportWidth, setter: null);

			// The returned object is either the one passed in as parent or the newly created one,
			// so chained callers keep working on one instance.
			return bindableType;
		}
	}
}
