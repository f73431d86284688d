/*
 * Root of the text-element chain. It describes TextElement without calling another builder, so its
 * members end up in every description built through 011, 010 and 009. The four position pointers,
 * Name and the two dispatcher properties have a getter and no setter, and XamlRoot is the one CLR
 * property with a setter. The remaining members are dependency properties passed by their property
 * objects. No activator is added anywhere in this builder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	internal static class MetadataBuilder_012
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// In the chains shown, this is reached with a parent from 011, so the index and type
			// here apply only to a direct Build() call.
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				30//typeIndex: 30
				, sourceType: typeof (global::Microsoft.UI.Xaml.Documents.TextElement)
			);
			
			// All four TextPointer properties have a null setter. Each read calls the instance's
			// property getter again, so nothing is cached in the description.
			res.AddProperty("ContentEnd", typeof(global::Microsoft.UI.Xaml.Documents.TextPointer), GetContentEnd, null );
			res.AddProperty("ContentStart", typeof(global::Microsoft.UI.Xaml.Documents.TextPointer), GetContentStart, null );
			res.AddProperty("ElementEnd", typeof(global::Microsoft.UI.Xaml.Documents.TextPointer), GetElementEnd, null );
			res.AddProperty("ElementStart", typeof(global::Microsoft.UI.Xaml.Documents.TextPointer), GetElementStart, null );
			// XamlRoot is writable (Name's setter is internal in Uno 7); its setter casts without a null
			// check, so null is assigned through while any other type throws InvalidCastException.
			res.AddProperty("Name", typeof(string), GetName, null );
			res.AddProperty("XamlRoot", typeof(global::Microsoft.UI.Xaml.XamlRoot), GetXamlRoot, SetXamlRoot );
			// Dispatcher and DispatcherQueue are read-only for binding.
			res.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null );
			res.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null );
			// As in 008, dependency properties are registered by object alone. Several of them,
			// such as the font, foreground and character-spacing properties, share names with
			// ContentPresenter's list but belong to TextElement.
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.AccessKeyProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.AccessKeyScopeOwnerProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.ExitDisplayModeOnAccessKeyInvokedProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.IsAccessKeyScopeProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.KeyTipHorizontalOffsetProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.KeyTipPlacementModeProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.KeyTipVerticalOffsetProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.LanguageProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.FontFamilyProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.FontStyleProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.FontStretchProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.FontSizeProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.IsTextScaleFactorEnabledProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.ForegroundProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.FontWeightProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.CharacterSpacingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.TextDecorationsProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.BaseLineAlignmentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Documents.TextElement.AllowFocusOnInteractionProperty);
			return res;
		}
		/// <summary>
		/// Every accessor casts to TextElement, so it works on any subclass instance the derived
		/// builders describe. An instance of another type throws InvalidCastException.
		/// </summary>
		private static object GetContentEnd(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).ContentEnd;
		private static object GetContentStart(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).ContentStart;
		private static object GetElementEnd(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).ElementEnd;
		private static object GetElementStart(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).ElementStart;
		private static object GetName(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).Name;
		private static object GetXamlRoot(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).XamlRoot;
		private static void SetXamlRoot(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).XamlRoot = (Microsoft.UI.Xaml.XamlRoot)value;
		/// <summary>
		/// Dispatcher and DispatcherQueue are read from the instance on each call, and precedence
		/// is ignored here as in every other accessor.
		/// </summary>
		private static object GetDispatcher(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).Dispatcher;
		private static object GetDispatcherQueue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Documents.TextElement) instance).DispatcherQueue;
	}
}
