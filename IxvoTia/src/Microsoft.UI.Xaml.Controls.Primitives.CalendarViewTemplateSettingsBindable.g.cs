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
	/// MetadataBuilder_397.CalendarViewTemplateSettings
	/// </summary>
	internal static class MetadataBuilder_397
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(default);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(20, typeof(global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings));
			bindableType.AddProperty("MinViewWidth", typeof(double), GetMinViewWidth, null);
			bindableType.AddProperty("HeaderText", typeof(string), GetHeaderText, null);
			bindableType.AddProperty("WeekDay1", typeof(string), GetWeekDay1, null);
			bindableType.AddProperty("WeekDay2", typeof(string), GetWeekDay2, null);
			bindableType.AddProperty("WeekDay3", typeof(string), GetWeekDay3, null);
			bindableType.AddProperty("WeekDay4", typeof(string), GetWeekDay4, null);
			bindableType.AddProperty("WeekDay5", typeof(string), GetWeekDay5, null);
			bindableType.AddProperty("WeekDay6", typeof(string), GetWeekDay6, null);
			bindableType.AddProperty("WeekDay7", typeof(string), GetWeekDay7, null);
			bindableType.AddProperty("HasMoreContentAfter", typeof(bool), GetHasMoreContentAfter, null);
			bindableType.AddProperty("HasMoreContentBefore", typeof(bool), GetHasMoreContentBefore, null);
			bindableType.AddProperty("HasMoreViews", typeof(bool), GetHasMoreViews, null);
			bindableType.AddProperty("ClipRect", typeof(global::Windows.Foundation.Rect), GetClipRect, null);
			bindableType.AddProperty("CenterX", typeof(double), GetCenterX, null);
			bindableType.AddProperty("CenterY", typeof(double), GetCenterY, null);
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
			return bindableType;
		}

		private static object GetMinViewWidth(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).MinViewWidth;

		private static object GetHeaderText(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).HeaderText;

		private static object GetWeekDay1(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay1;

		private static object GetWeekDay2(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay2;

		private static object GetWeekDay3(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay3;

		private static object GetWeekDay4(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay4;

		private static object GetWeekDay5(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay5;

		private static object GetWeekDay6(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay6;

		private static object GetWeekDay7(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).WeekDay7;

		private static object GetHasMoreContentAfter(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).HasMoreContentAfter;

		private static object GetHasMoreContentBefore(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).HasMoreContentBefore;

		private static object GetHasMoreViews(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).HasMoreViews;

		private static object GetClipRect(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).ClipRect;

		private static object GetCenterX(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).CenterX;

		private static object GetCenterY(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).CenterY;

		private static object GetDispatcher(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).Dispatcher;

		private static object GetDispatcherQueue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings)instance).DispatcherQueue;

	}
}
