/*
 * Describes VirtualizingStackPanel for binding. It creates the BindableType and lets
 * MetadataBuilder_377 add the OrientedVirtualizingPanel members and, through it, the
 * VirtualizingPanel ones. It then adds an activator and four dependency properties. The calls
 * therefore run through 376, 377, 375 and MetadataBuilder_003, all working on one shared object.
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
	internal static partial class MetadataBuilder_376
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
				new global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel();

			global::Uno.UI.DataBinding.BindableType bindableType;
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                125, typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel));
			// The base members are added before the stack panel's own. Because the parent passed
			// here is non-null, MetadataBuilder_377 skips its own activator.
			MetadataBuilder_377.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				// The activator is registered after the base builders return, so a standalone
				// description constructs a VirtualizingStackPanel.
				bindableType.AddActivator(CreateInstance);
			}
			// This AddProperty overload takes the static DependencyProperty field instead of a
			// name with getter and setter delegates.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel.AreScrollSnapPointsRegularProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel.IsVirtualizingProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel.OrientationProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.VirtualizingStackPanel.VirtualizationModeProperty);

			return bindableType;
		}
	}
}
