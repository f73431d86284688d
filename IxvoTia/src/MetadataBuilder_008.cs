/*
 * Builds the binding description for ContentPresenter. It first extends the description from
 * MetadataBuilder_004, and MetadataBuilder_007 in turn extends it for RichTextBlock. Two CLR
 * properties are exposed through accessor methods written here. The rest are registered by passing
 * their dependency-property objects, so this class defines no getter or setter for them. When
 * called with a parent, it only adds members and leaves creation to the activator registered by
 * the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	internal static class MetadataBuilder_008
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026")]
		[UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// With a null parent, this creates a fresh description for ContentPresenter. When
			// reached from 007, the RichTextBlock description is extended instead, and this index
			// and type are ignored.
			var res = parent ?? new global::Uno.UI.DataBinding.BindableType(
				136//typeIndex: 136
				, type: typeof (global::Microsoft.UI.Xaml.Controls.ContentPresenter)
			);
			
			// Members from MetadataBuilder_004 are added to res before ContentPresenter's own, on
			// the same object.
			global::IxvoTia.MetadataBuilder_004.Build(res);
			if (parent == null)
			{
				// Registered only when ContentPresenter is the type being described, not when a
				// derived builder passed its description in.
				res.AddActivator(CreateInstance);
			}
			// BackgroundTransition can be read and written. ContentTemplateRoot has a null setter
			// and so is read-only here.
			res.AddProperty("BackgroundTransition", typeof(Microsoft.UI.Xaml.BrushTransition), GetBackgroundTransition, SetBackgroundTransition );
			res.AddProperty("ContentTemplateRoot", typeof(Microsoft.UI.Xaml.UIElement), GetContentTemplateRoot, null );
			// This overload takes the dependency-property object alone, with no delegates from
			// this class. Every entry from here to CornerRadiusProperty follows the same form.
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.CharacterSpacingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.LineHeightProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.LineStackingStrategyProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.OpticalMarginAlignmentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.TextLineBoundsProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.ContentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.ContentTemplateProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.ContentTemplateSelectorProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.ContentTransitionsProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.BackgroundSizingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.ForegroundProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.FontWeightProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.FontSizeProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.IsTextScaleFactorEnabledProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.FontFamilyProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.FontStyleProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.FontStretchProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.TextWrappingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.MaxLinesProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.TextTrimmingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.TextAlignmentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.HorizontalContentAlignmentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.VerticalContentAlignmentProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.PaddingProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.BorderThicknessProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.BorderBrushProperty);
			res.AddProperty(Microsoft.UI.Xaml.Controls.ContentPresenter.CornerRadiusProperty);
			return res;
		}
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.ContentPresenter();
		private static object GetBackgroundTransition(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ContentPresenter) instance).BackgroundTransition;
		/// <summary>
		/// Unlike 007's value-type setters, this one has no null check. BrushTransition is a
		/// reference type, so a null value is assigned as is, while an object of another type
		/// throws InvalidCastException.
		/// </summary>
		private static void SetBackgroundTransition(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ContentPresenter) instance).BackgroundTransition = (Microsoft.UI.Xaml.BrushTransition)value;
		private static object GetContentTemplateRoot(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Controls.ContentPresenter) instance).ContentTemplateRoot;
	}
}
