/*
 * Builds the binding description of WebView2. It adds an activator, a read-only CoreWebView2
 * property read through a cast getter, and five dependency properties, all after
 * MetadataBuilder_175 has filled the same BindableType. When called with a non-null parent, it
 * reuses that object and leaves the activator to the caller.
 */
using System;
using System.Collections.Concurrent;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{
	internal static partial class MetadataBuilder_378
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
				new global::Microsoft.UI.Xaml.Controls.WebView2();
			// Returns the control's CoreWebView2 as object and does not use the precedence
			// argument. Through binding, this value can only be read.
			static global::System.Object GetCoreWebView2(global::System.Object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Controls.WebView2)instance).CoreWebView2;

			global::Uno.UI.DataBinding.BindableType bindableType;
			// A new BindableType is created only when no parent is given.
			bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(                136, typeof(global::Microsoft.UI.Xaml.Controls.WebView2));
			// This runs first, so the members added by MetadataBuilder_175 come before WebView2's
			// own on the shared object.
			MetadataBuilder_175.Build(parent: bindableType);
			if (parent is null/*i.e. we're in the ctor stage*/)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// CoreWebView2 is the one entry here registered by name with a getter. The rest are
			// added through their static DependencyProperty fields.
			bindableType.AddProperty(property: "CoreWebView2", propertyType: typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2), getter: GetCoreWebView2, setter: null);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColorProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WebView2.CanGoBackProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WebView2.CanGoForwardProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WebView2.SourceProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.WebView2.IsScrollEnabledProperty);

			return bindableType;
		}
	}
}
