/*
 * Builds the binding metadata for SemanticZoom. Build() creates the type and adds a SemanticZoom
 * activator, while Build(parent) skips the activator and appends to the caller's type.
 * MetadataBuilder_175.Build is applied first, and then five SemanticZoom dependency properties are
 * registered, covering the zoomed-in and zoomed-out views and related flags.
 */
using System;
using Uno.Extensions;
using Uno.UI.DataBinding;

#pragma warning disable CS0169
#pragma warning disable 414
#pragma warning disable CS1591

namespace IxvoTia
{
	internal static class MetadataBuilder_333
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null);
		}

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			global::Uno.UI.DataBinding.BindableType type;

			type = parent ?? new global::Uno.UI.DataBinding.BindableType(
				135, typeof(global::Microsoft.UI.Xaml.Controls.SemanticZoom));

			MetadataBuilder_175.Build(type);

			// Guards the activator so that a caller-owned type keeps its own factory.
			if(parent == null)
			{
				type.AddActivator(CreateInstance);
			}
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SemanticZoom.CanChangeViewsProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SemanticZoom.IsZoomOutButtonEnabledProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SemanticZoom.IsZoomedInViewActiveProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SemanticZoom.ZoomedInViewProperty);
			type.AddProperty(global::Microsoft.UI.Xaml.Controls.SemanticZoom.ZoomedOutViewProperty);

			return type;
		}

		/// <summary>
		/// Creates a new SemanticZoom on each call.
		/// </summary>
		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Controls.SemanticZoom();
	}
}
