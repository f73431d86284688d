/*
 * Builds binding metadata for Transform3D with no base builder call and no activator. The record,
 * whether passed in or created, receives only the Dispatcher and DispatcherQueue entries. Both are
 * served by the two getter delegates, which cast the instance and read the property. Build()
 * passes null and so creates a record for Transform3D.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_594
	{
		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Media3D.Transform3D
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(default);

		/// <summary>
		/// Registers metadata for Microsoft.UI.Xaml.Media.Media3D.Transform3D
		/// </summary>
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Nothing runs on the record before these entries, so a record created here starts
			// with just the two added below.
			var metadata = parent ?? new BindableType(
				5,
				typeof(global::Microsoft.UI.Xaml.Media.Media3D.Transform3D)
			);

			// Dispatcher and DispatcherQueue are plain properties, so each is
			// registered by name with a getter and a null setter, which makes them read-only to
			// bindings.
			metadata.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), getter: GetDispatcher, setter: null);

			metadata.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), getter: GetDispatcherQueue, setter: null);

			return metadata;
		}

		/// <summary>
		/// The precedence argument is unused; the cast throws InvalidCastException when the
		/// instance is not a Transform3D.
		/// </summary>
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Media.Media3D.Transform3D)instance).Dispatcher;

		/// <summary>
		/// Same cast as GetDispatcher, returning the DispatcherQueue property instead.
		/// </summary>
		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence) => ((global::Microsoft.UI.Xaml.Media.Media3D.Transform3D)instance).DispatcherQueue;

	}

}
