/*
 * Builds the binding metadata record for Storyboard by reusing a record passed in by a caller or
 * creating one. MetadataBuilder_516 runs on it before Storyboard's own entries are added. A
 * Storyboard constructor is attached only on the create-new path. Children is registered by name
 * with the GetChildren delegate, while TargetName and TargetProperty go in through their
 * dependency property fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_580
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.Storyboard
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Animation.Storyboard
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var metadata = parent ?? new BindableType(
				12,
				typeof(global::Microsoft.UI.Xaml.Media.Animation.Storyboard)
			);

			global::IxvoTia.MetadataBuilder_516.Build(metadata);

			if(parent is null)
			{
				metadata.AddActivator(CreateInstance);

			}

			// Children is given by name and declared type TimelineCollection with only a getter;
			// the null setter leaves the binding system no delegate to write through.
			metadata.AddProperty("Children", typeof(global::Microsoft.UI.Xaml.Media.Animation.TimelineCollection), getter: GetChildren, setter: null);
			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.Storyboard.TargetNameProperty);

			metadata.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.Storyboard.TargetPropertyProperty);

			return metadata;
		}

		private static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.Storyboard();

		/// <summary>
		/// Ignores precedence and returns the instance's live Children collection; an instance that
		/// is not a Storyboard makes the cast throw InvalidCastException, and a null instance
		/// throws NullReferenceException.
		/// </summary>
		private static object GetChildren(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Media.Animation.Storyboard)instance).Children;

	}

}
