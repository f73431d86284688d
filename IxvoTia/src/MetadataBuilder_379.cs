/*
 * Builds the binding description of WrapGrid. It creates the BindableType and passes it to
 * MetadataBuilder_377, so OrientedVirtualizingPanel and VirtualizingPanel members are added first.
 * It then adds a WrapGrid activator and six dependency properties. It follows the same shape as
 * the VirtualizingStackPanel builder, which also builds on MetadataBuilder_377.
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
	internal static partial class MetadataBuilder_379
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
				new global::Microsoft.UI.Xaml.Controls.WrapGrid();

			global::Uno.UI.DataBinding.BindableType bindableType;
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                129, typeof(global::Microsoft.UI.Xaml.Controls.WrapGrid));
			// MetadataBuilder_377 sees a non-null parent here, so it skips its own activator and
			// only adds properties.
			MetadataBuilder_377.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				// The activator is added after the base calls return, so a standalone description
				// constructs a WrapGrid.
				bindableType.AddActivator(CreateInstance);
			}
			// The alignment, item size, row or column limit and orientation properties are
			// registered through their static DependencyProperty fields, with no getter or setter
			// delegates.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.HorizontalChildrenAlignmentProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.ItemHeightProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.ItemWidthProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.MaximumRowsOrColumnsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.OrientationProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WrapGrid.VerticalChildrenAlignmentProperty);

			return bindableType;
		}
	}
}
