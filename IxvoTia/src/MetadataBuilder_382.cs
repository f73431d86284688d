/*
 * Builds the binding description of LayoutPanel. MetadataBuilder_003 adds its members to the
 * shared BindableType first. This builder then adds an activator, when it created the object
 * itself, a LayoutState property backed by a getter and setter, and five dependency properties.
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
	internal static partial class MetadataBuilder_382
	{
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
				new global::Microsoft.UI.Xaml.Controls.LayoutPanel();
			// LayoutState is typed object, so the getter returns it without conversion and ignores
			// precedence.
			static global::System.Object GetLayoutState(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.LayoutPanel)instance).LayoutState;
			// There is no null check or cast here, so any value, including null, is assigned
			// straight to LayoutState.
			static void SetLayoutState(global::System.Object instance, global::System.Object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				((global::Microsoft.UI.Xaml.Controls.LayoutPanel)instance).LayoutState = value;
			}

			global::Uno.UI.DataBinding.BindableType bindableType;
			// A supplied parent is reused and no activator is added, so a caller building a
			// derived type keeps control of construction.
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                117, typeof(global::Microsoft.UI.Xaml.Controls.LayoutPanel));
			// MetadataBuilder_375 also calls MetadataBuilder_003, so the VirtualizingPanel and
			// LayoutPanel descriptions both receive its members before adding their own different
			// ones.
			MetadataBuilder_003.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// LayoutState is the only entry here registered by name. It uses typeof(object) as its
			// type and passes both delegates, so binding can read and write it.
			bindableType.AddProperty(property: "LayoutState", propertyType: typeof(object), getter: GetLayoutState, setter: SetLayoutState);
			// The border, padding, corner radius and layout properties are added through their
			// static DependencyProperty fields.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LayoutPanel.BorderBrushProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LayoutPanel.BorderThicknessProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LayoutPanel.PaddingProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LayoutPanel.CornerRadiusProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.LayoutPanel.LayoutProperty);

			return bindableType;
		}
	}
}
