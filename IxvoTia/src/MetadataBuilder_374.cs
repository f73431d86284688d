/*
 * Describes VirtualizingLayoutContext to the Uno data-binding layer as a BindableType. The
 * description holds an activator that constructs the type and five named properties, read and
 * written through static lambdas that cast the boxed instance. The parameterless Build starts a
 * fresh description, while Build(parent) lets another builder append these members onto an object
 * it already owns. Inside, MetadataBuilder_255.Build runs on the same object first, and then the
 * activator and the local properties are added.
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
	internal static partial class MetadataBuilder_374
	{
		/// <summary>
		/// Entry point for a standalone description. Passing null makes the overload below create
		/// the BindableType and register the activator.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			global::Uno.UI.DataBinding.IBindableType bindableType;
			bindableType = Build(parent: null);

			return bindableType;
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			static global::System.Object CreateInstance() =>
				new global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext();
			// Each getter ignores the precedence argument and returns the property value boxed as
			// object. ItemCount has no matching setter, so it is registered as read-only.
			static global::System.Object GetItemCount(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).ItemCount;
	
			static global::System.Object GetLayoutOrigin(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).LayoutOrigin;
			static void SetLayoutOrigin(global::System.Object instance, global::System.Object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				// A null value is skipped rather than unboxed, because casting null to the Point
				// struct would throw NullReferenceException. In that case the existing
				// LayoutOrigin is left unchanged.
				if (value != null)
				{
					((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).LayoutOrigin = (global::Windows.Foundation.Point)value;
				}
			}

			static global::System.Object GetVisibleRect(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).VisibleRect;
	
			static global::System.Object GetRealizationRect(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).RealizationRect;
	
			static global::System.Object GetRecommendedAnchorIndex(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext)instance).RecommendedAnchorIndex;

			global::Uno.UI.DataBinding.BindableType bindableType;
			// A caller's object is reused when one is passed, so the members of the whole chain of
			// builders accumulate on a single BindableType. A new one is created only when parent
			// is null.
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                12, typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext));
			// This runs before this builder's own AddProperty calls, so the members
			// MetadataBuilder_255 adds land on the object first.
			MetadataBuilder_255.Build(parent: bindableType);
			// The activator is added only by the builder that created the object. When this method
			// is reached through another builder's parent argument, that caller adds its own
			// activator for the type it is building.
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// The read-only properties pass setter: null. LayoutOrigin is the only one here that
			// also gets a setter, SetLayoutOrigin.
			bindableType.AddProperty(name: "ItemCount", propertyType: typeof(int), getter: GetItemCount, setter: null);
			bindableType.AddProperty(name: "LayoutOrigin", propertyType: typeof(global::Windows.Foundation.Point), getter: GetLayoutOrigin, setter: SetLayoutOrigin);
			bindableType.AddProperty(name: "VisibleRect", propertyType: typeof(global::Windows.Foundation.Rect), getter: GetVisibleRect, setter: null);
			bindableType.AddProperty(name: "RealizationRect", propertyType: typeof(global::Windows.Foundation.Rect), getter: GetRealizationRect, setter: null);
			bindableType.AddProperty(name: "RecommendedAnchorIndex", propertyType: typeof(int), getter: GetRecommendedAnchorIndex, setter: null);

			return bindableType;
		}
	}
}
