/*
 * Builds the binding description of VirtualizingPanel: an activator plus one read-only
 * ItemContainerGenerator property, layered onto whatever MetadataBuilder_003.Build adds to the
 * same object. MetadataBuilder_377 calls Build(parent) here, so these members also become part of
 * the OrientedVirtualizingPanel description.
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
	internal static partial class MetadataBuilder_375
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
				new global::Microsoft.UI.Xaml.Controls.VirtualizingPanel();
			// Casts the boxed instance and returns its ItemContainerGenerator. The precedence
			// argument is not used.
			static global::System.Object GetItemContainerGenerator(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.VirtualizingPanel)instance).ItemContainerGenerator;

			global::Uno.UI.DataBinding.BindableType bindableType;
			// When a parent is given, no new object is made and the activator below is skipped,
			// which leaves the caller to supply one for its own type.
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                112, typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingPanel));
			// MetadataBuilder_003 fills the shared object before the ItemContainerGenerator entry
			// is added.
			MetadataBuilder_003.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Passing setter: null exposes ItemContainerGenerator for reading only.
			bindableType.AddProperty(property: "ItemContainerGenerator", propertyType: typeof(global::Microsoft.UI.Xaml.Controls.ItemContainerGenerator), getter: GetItemContainerGenerator, setter: null);

			return bindableType;
		}
	}
}
