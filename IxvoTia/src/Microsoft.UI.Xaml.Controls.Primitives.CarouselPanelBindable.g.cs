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
	/// MetadataBuilder_398.CarouselPanel
	/// </summary>
	internal static class MetadataBuilder_398
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(default);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(123, typeof(global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel));
			global::IxvoTia.MetadataBuilder_375.Build(bindableType);
			if(parent is null)
			{
				// If the type, or any base type doesn't implement OnPropertyChanged,
				// stick with Uno.UI.UI.DataBinding.DependencyObjectStore.PropertyChanged
				// to receive property change notifications.
				bindableType.AddActivator(() => new global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel());
			}
			bindableType.AddProperty("AreHorizontalSnapPointsRegular", typeof(bool), GetAreHorizontalSnapPointsRegular, null);
			bindableType.AddProperty("AreVerticalSnapPointsRegular", typeof(bool), GetAreVerticalSnapPointsRegular, null);
			bindableType.AddProperty("CanHorizontallyScroll", typeof(bool), GetCanHorizontallyScroll, SetCanHorizontallyScroll);
			bindableType.AddProperty("CanVerticallyScroll", typeof(bool), GetCanVerticallyScroll, SetCanVerticallyScroll);
			bindableType.AddProperty("ExtentHeight", typeof(double), GetExtentHeight, null);
			bindableType.AddProperty("ExtentWidth", typeof(double), GetExtentWidth, null);
			bindableType.AddProperty("HorizontalOffset", typeof(double), GetHorizontalOffset, null);
			bindableType.AddProperty("ScrollOwner", typeof(object), GetScrollOwner, SetScrollOwner);
			bindableType.AddProperty("VerticalOffset", typeof(double), GetVerticalOffset, null);
			bindableType.AddProperty("ViewportHeight", typeof(double), GetViewportHeight, null);
			bindableType.AddProperty("ViewportWidth", typeof(double), GetViewportWidth, null);
			return bindableType;
		}

		private static object GetAreHorizontalSnapPointsRegular(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).AreHorizontalSnapPointsRegular;

		private static object GetAreVerticalSnapPointsRegular(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).AreVerticalSnapPointsRegular;

		private static object GetCanHorizontallyScroll(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).CanHorizontallyScroll;

		private static void SetCanHorizontallyScroll(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value is not null) { ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).CanHorizontallyScroll = (bool)value; }
		}

		private static object GetCanVerticallyScroll(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).CanVerticallyScroll;

		private static void SetCanVerticallyScroll(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value is not null) { ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).CanVerticallyScroll = (bool)value; }
		}

		private static object GetExtentHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ExtentHeight;

		private static object GetExtentWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ExtentWidth;

		private static object GetHorizontalOffset(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).HorizontalOffset;

		private static object GetScrollOwner(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ScrollOwner;

		private static void SetScrollOwner(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ScrollOwner = value;
		}

		private static object GetVerticalOffset(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).VerticalOffset;

		private static object GetViewportHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ViewportHeight;

		private static object GetViewportWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel)instance).ViewportWidth;
	}
}
