/*
 * Describes PathFigure for binding without delegating to any base builder. It adds an activator
 * when it owns the instance, registers Dispatcher and DispatcherQueue through local getters with
 * no setters, and then adds four dependency properties: StartPoint, Segments, IsFilled and
 * IsClosed. Through Build(), the result holds six properties and one activator.
 */
namespace IxvoTia
{
	internal static class MetadataBuilder_484
	{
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
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(estimatedPropertySize: 9, sourceType: typeof(global::Microsoft.UI.Xaml.Media.PathFigure));
			// Unlike the builders that delegate, nothing runs before this check, so the activator
			// is the first thing added to a new instance.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// The dispatcher entries are declared here directly rather than by calling
			// MetadataBuilder_481, which only handles Projection and would fail its cast on a
			// PathFigure.
			bindableType.AddProperty(name: "Dispatcher", propertyType: typeof(global::Windows.UI.Core.CoreDispatcher), getter: GetDispatcher, setter: null);
			bindableType.AddProperty(name: "DispatcherQueue", propertyType: typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), getter: GetDispatcherQueue, setter: null);
			// These four come straight from dependency property fields, so reads and writes go
			// through the dependency property system rather than local getters.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathFigure.StartPointProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathFigure.SegmentsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathFigure.IsFilledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Media.PathFigure.IsClosedProperty);
			return bindableType;

			static object CreateInstance()
				=> new global::Microsoft.UI.Xaml.Media.PathFigure();

			// The precedence argument is unused. A non-PathFigure instance makes the cast throw
			// InvalidCastException.
			static object GetDispatcher(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
				=> ((global::Microsoft.UI.Xaml.Media.PathFigure)instance).Dispatcher;

			static object GetDispatcherQueue(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
				=> ((global::Microsoft.UI.Xaml.Media.PathFigure)instance).DispatcherQueue;

		}
	}
}
