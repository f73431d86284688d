/*
 * Describes Projection to the binding system. Build either creates a new BindableType for
 * Projection or fills one handed in by another builder, then registers Dispatcher and
 * DispatcherQueue with hand-written getters. MetadataBuilder_480 and MetadataBuilder_488 pass
 * their own instance in, so these two entries land on it before their own properties.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_481
	{
		/// <summary>
		/// The parameterless form passes null, so the other overload allocates a fresh instance
		/// instead of extending a caller's.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(parent: null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026",
			Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111",
			Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// No activator is registered here whether or not parent is null, unlike the other
			// builders in this group.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(estimatedPropertySize: 5, sourceType: typeof(global::Microsoft.UI.Xaml.Media.Projection));
			// Dispatcher and DispatcherQueue are read-only for binding because
			// the setter is null.
			bindableType.AddProperty(name: "Dispatcher", propertyType: typeof(global::Windows.UI.Core.CoreDispatcher), getter: GetDispatcher, setter: null);
			bindableType.AddProperty(name: "DispatcherQueue", propertyType: typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), getter: GetDispatcherQueue, setter: null);
			return bindableType;

			// The precedence argument is ignored. The cast throws InvalidCastException if the
			// instance is not a Projection, and a null instance fails on the member access.
			static object GetDispatcher(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
				=> ((global::Microsoft.UI.Xaml.Media.Projection)instance).Dispatcher;

			static object GetDispatcherQueue(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
				=> ((global::Microsoft.UI.Xaml.Media.Projection)instance).DispatcherQueue;

		}
	}
}
