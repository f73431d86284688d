/*
 * Describes Acheron.RichTextBlock to the Uno data-binding layer as a BindableType. The description
 * holds a way to create an instance and a getter, plus an optional setter, for each exposed
 * property. Build first hands the object to MetadataBuilder_008, which adds the ContentPresenter
 * members. It then adds the activator and the RichTextBlock-specific properties, so the base
 * members are registered before these. The private static accessors cast the untyped instance to
 * RichTextBlock and never read the precedence argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	/// <summary>
	/// Holds no state. Every call to Build() allocates a new BindableType, so a caller that wants
	/// one shared description has to keep the result itself.
	/// </summary>
	internal static class MetadataBuilder_007
	{
		/// <summary>
		/// Entry point for describing RichTextBlock itself. Passing null makes the overload
		/// allocate the description and register the activator.
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// When a parent is supplied, the caller's object is extended in place, and the index
			// 144 and the type given here are not used. Only a null parent creates a new
			// description from them.
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				144//typeIndex: 144
				, type: typeof (global::Acheron.RichTextBlock)
			);
			
			// The base chain runs first. Because 008 receives a non-null parent, it adds
			// ContentPresenter's members to res but registers no activator of its own.
			global::IxvoTia.MetadataBuilder_008.Build(res);
			// Only the builder for the most derived type registers an activator. For example, when
			// Build() here is called, 008 sees res and skips its own activator, so the single
			// activator on the result creates a RichTextBlock, not a ContentPresenter.
			if (parent == null)
			{
				res.AddActivator(CreateInstance);
			}
			// Blocks, TextHighlighters and ContentEnd get a null setter. Bindings can read these
			// objects through this description but cannot assign new ones.
			res.AddProperty("Blocks", typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Documents.Block>), GetBlocks, null );
			res.AddProperty("TextHighlighters", typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Documents.TextHighlighter>), GetTextHighlighters, null );
			// The value-typed properties from here to TextTrimming get a getter and a setter.
			res.AddProperty("IsTextSelectionEnabled", typeof(bool), GetIsTextSelectionEnabled, SetIsTextSelectionEnabled );
			res.AddProperty("TextReadingOrder", typeof(global::Microsoft.UI.Xaml.TextReadingOrder), GetTextReadingOrder, SetTextReadingOrder );
			res.AddProperty("MaxLines", typeof(int), GetMaxLines, SetMaxLines );
			res.AddProperty("TextWrapping", typeof(global::Microsoft.UI.Xaml.TextWrapping), GetTextWrapping, SetTextWrapping );
			res.AddProperty("TextTrimming", typeof(global::Microsoft.UI.Xaml.TextTrimming), GetTextTrimming, SetTextTrimming );
			res.AddProperty("ContentEnd", typeof(global::Acheron.RichTextBlock.CharacterEnd), GetContentEnd, null );
			return res;
		}
		private static object CreateInstance() => new global::Acheron.RichTextBlock();
		/// <summary>
		/// Getters return object, so bool, int and enum results are boxed. The precedence parameter
		/// is only there to fit the delegate shape.
		/// </summary>
		private static object GetBlocks(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).Blocks;
		private static object GetTextHighlighters(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).TextHighlighters;
		private static object GetIsTextSelectionEnabled(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).IsTextSelectionEnabled;
		/// <summary>
		/// The null check matters because unboxing null to bool throws. A null value is ignored and
		/// the property keeps its current value. A boxed value of another type, such as an int 1,
		/// still throws InvalidCastException.
		/// </summary>
		private static void SetIsTextSelectionEnabled(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) ((global::Acheron.RichTextBlock) instance).IsTextSelectionEnabled = (bool)value; }
		private static object GetTextReadingOrder(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).TextReadingOrder;
		private static void SetTextReadingOrder(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) ((global::Acheron.RichTextBlock) instance).TextReadingOrder = (Microsoft.UI.Xaml.TextReadingOrder)value; }
		private static object GetMaxLines(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).MaxLines;
		/// <summary>
		/// Same pattern as the other setters: a null is dropped, and a boxed int such as 3 is
		/// unboxed and assigned. A boxed long 3 would throw, because unboxing needs the exact type.
		/// </summary>
		private static void SetMaxLines(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) ((global::Acheron.RichTextBlock) instance).MaxLines = (int)value; }
		private static object GetTextWrapping(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).TextWrapping;
		private static void SetTextWrapping(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) ((global::Acheron.RichTextBlock) instance).TextWrapping = (Microsoft.UI.Xaml.TextWrapping)value; }
		private static object GetTextTrimming(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).TextTrimming;
		private static void SetTextTrimming(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if(value != null) ((global::Acheron.RichTextBlock) instance).TextTrimming = (Microsoft.UI.Xaml.TextTrimming)value; }
		/// <summary>
		/// ContentEnd is typed here as RichTextBlock.CharacterEnd, not the TextPointer used for
		/// TextElement in MetadataBuilder_012. This is a separate member on a separate chain.
		/// </summary>
		private static object GetContentEnd(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Acheron.RichTextBlock) instance).ContentEnd;
	}
}
