/*
 * Builds the binding description of DatePickerSelector. MetadataBuilder_177 first adds its members
 * to the shared BindableType. This builder then adds a constructor-based activator, when it
 * created the object itself, and six dependency properties for the date, field visibility and year
 * range.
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
	internal static partial class MetadataBuilder_381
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
			// This is used only as the activator, and only when Build runs without a parent.
			static global::System.Object CreateInstance() =>
				new global::Microsoft.UI.Xaml.Controls.DatePickerSelector();

			global::Uno.UI.DataBinding.BindableType bindableType;
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                141, typeof(global::Microsoft.UI.Xaml.Controls.DatePickerSelector));
			// This is called before the activator and properties are added, so the base members
			// come first on the object.
			MetadataBuilder_177.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Each entry comes from a static DependencyProperty field on DatePickerSelector, so no
			// getter or setter delegates are defined in this builder.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.DateProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.DayVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.MonthVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.YearVisibleProperty);
			// MaxYear and MinYear are registered as two separate entries, and this code sets no
			// relation between them.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.MaxYearProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.DatePickerSelector.MinYearProperty);

			return bindableType;
		}
	}
}
