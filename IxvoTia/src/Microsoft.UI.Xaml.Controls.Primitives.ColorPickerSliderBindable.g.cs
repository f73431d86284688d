using System;
using System.Diagnostics.CodeAnalysis;
using Uno;
using Uno.UI;
using Uno.UI.DataBinding;
using Uno.Extensions;
using Uno.UI.Helpers.Xaml;
using Uno.UI.Xaml;
using Uno.UI.Xaml.Core;
using Uno.UI.Xaml.Markup;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	/// <summary>
	/// MetadataBuilder_399.ColorPickerSlider
	/// </summary>
	internal static class MetadataBuilder_399
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(default);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(148, typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ColorPickerSlider));
			global::IxvoTia.MetadataBuilder_334.Build(bindableType);
			if(parent is null)
			{
				// If the type, or any base type doesn't implement OnPropertyChanged,
				// stick with Uno.UI.UI.DataBinding.DependencyObjectStore.PropertyChanged
				// to receive property change notifications.
				bindableType.AddActivator(() => new global::Microsoft.UI.Xaml.Controls.Primitives.ColorPickerSlider());
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.Primitives.ColorPickerSlider.ColorChannelProperty);
			return bindableType;
		}
	}
}
