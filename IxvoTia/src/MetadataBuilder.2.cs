/*
 * Describes a set of XAML control types to Uno's binding system, with one static builder class per
 * type. Each builder produces an IBindableType that pairs a type id and CLR type with an activator
 * and the properties that bindings may read or write. The parameterless Build starts a new
 * descriptor. Build(parent) instead fills a descriptor handed in by a derived type's builder, so
 * chains such as MapElementsLayer over MapLayer, or MapIcon over MapElement, add the base
 * properties first and the derived ones after. The activator comes only from the builder that
 * created the descriptor, so the factory always belongs to the outermost type.
 */
using System;
using Uno.UI.Xaml;
using Uno.UI.DataBinding;
using System.Threading.Channels;
using Google.Protobuf.Collections;
using System.Runtime.CompilerServices;
using Windows.System;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI.StartScreen;
using Google.Protobuf;
using Uno.Disposables;
using Windows.Storage.Streams;
using GLib;
using Uri=System.Uri;
using System.Buffers;
using System.Net.NetworkInformation;
using Tmds.DBus.Protocol;
using System.Net.WebSockets;
using NAudio.Wave;
namespace IxvoTia
{
	/// <summary>
	/// Builds the binding descriptor for ListViewItem by adding one read-only plain property to the
	/// set that MetadataBuilder_205 supplies.
	/// </summary>
	internal static class MetadataBuilder_264
	{
		/// <summary>
		/// Entry point used when ListViewItem itself is the type being described, rather than the
		/// base of another type.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			// Passing null makes the other overload create the descriptor and register the
			// activator. The null-forgiving operator only silences the nullable warning; the value
			// passed is still null.
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// When a derived type's builder passes in its own descriptor, that descriptor is
			// reused and the id 137 and ListViewItem type given here are never applied. They take
			// effect only when this builder starts the chain.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					137, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem) // type
				);
			// The base properties are added to the same descriptor object before this type's own,
			// so MetadataBuilder_205 extends it rather than returning a separate one.
			MetadataBuilder_205.Build(bindableType);
			// The activator is registered only for a descriptor created here. Otherwise a base
			// builder would install a factory for the base type on a descriptor that belongs to a
			// derived type.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// TemplateSettings is a plain CLR property, so it is registered by name and type with
			// a getter and no setter, which leaves it read-only to bindings.
			bindableType.AddProperty(
				"TemplateSettings",
				typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ListViewItemTemplateSettings),
				GetTemplateSettings);
			return bindableType;
		}
		/// <summary>
		/// This is the descriptor's factory only when ListViewItem is the outermost type built.
		/// </summary>
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.ListViewItem();
		}
		/// <summary>
		/// The precedence argument is ignored. The instance is cast straight to ListViewItem, so
		/// passing any other object throws InvalidCastException.
		/// </summary>
		private static object GetTemplateSettings(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.ListViewItem)instance).TemplateSettings;
		}
	}
	/// <summary>
	/// Builds the MapControl descriptor on top of MetadataBuilder_175's properties and adds five
	/// dependency properties.
	/// </summary>
	internal static class MetadataBuilder_265
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			// Starts a fresh MapControl descriptor; the null parent is what enables the activator
			// below.
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 135 and the MapControl type are used only when no parent descriptor is
			// supplied.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					135, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MapControl) // type
				);
			MetadataBuilder_175.Build(bindableType);
			// As in the other builders, only a descriptor created here receives a MapControl
			// factory.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Dependency properties are passed as their DependencyProperty objects, so no getter
			// or setter methods are written for them in this class.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapControl.CenterProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapControl.InteractiveControlsVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapControl.LayersProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapControl.MapServiceTokenProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapControl.ZoomLevelProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MapControl();
		}
	}
	/// <summary>
	/// Builds the MapElement descriptor. Unlike most builders here, it calls no base builder, so it
	/// registers Dispatcher, DispatcherQueue, IsStoreInitialized, DataContext and TemplatedParent
	/// itself.
	/// </summary>
	internal static class MetadataBuilder_266
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			// Returns a standalone MapElement descriptor; MetadataBuilder_269 uses the other
			// overload instead.
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 5 and the MapElement type apply only to a descriptor created here.
			// MetadataBuilder_269 passes in its own MapIcon descriptor instead.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					5, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MapElement) // type
				);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// These three are registered with getters only, so bindings can read them but not set
			// them.
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher);
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue);
			bindableType.AddProperty("IsStoreInitialized", typeof(bool), GetIsStoreInitialized);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapElement.DataContextProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapElement.TemplatedParentProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MapElement();
		}
		/// <summary>
		/// Casts to MapElement, so the instance must be a MapElement or derive from it. This holds
		/// even when the getter sits on the MapIcon descriptor.
		/// </summary>
		private static object GetDispatcher(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapElement)instance).Dispatcher;
		}
		private static object GetDispatcherQueue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapElement)instance).DispatcherQueue;
		}
		/// <summary>
		/// The bool is boxed on return because every getter delegate here returns object.
		/// </summary>
		private static object GetIsStoreInitialized(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapElement)instance).IsStoreInitialized;
		}
	}
	/// <summary>
	/// Builds the MapLayer descriptor with the same five base properties as MetadataBuilder_266,
	/// again without a base builder. MetadataBuilder_267 calls it to seed the MapElementsLayer
	/// descriptor.
	/// </summary>
	internal static class MetadataBuilder_268
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// A new descriptor with id 5 and the MapLayer type is created only when this builder
			// is called directly.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					5, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MapLayer) // type
				);
			// This is skipped when MetadataBuilder_267 passes in its descriptor, so
			// MapElementsLayer keeps its own factory.
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher);
			bindableType.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue);
			bindableType.AddProperty("IsStoreInitialized", typeof(bool), GetIsStoreInitialized);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapLayer.DataContextProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapLayer.TemplatedParentProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MapLayer();
		}
		/// <summary>
		/// Casts to MapLayer, so the instance must be a MapLayer or derive from it. This includes
		/// the case where the getter is registered on the MapElementsLayer descriptor.
		/// </summary>
		private static object GetDispatcher(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapLayer)instance).Dispatcher;
		}
		private static object GetDispatcherQueue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapLayer)instance).DispatcherQueue;
		}
		/// <summary>
		/// Returns the boxed bool; precedence plays no part in the result.
		/// </summary>
		private static object GetIsStoreInitialized(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MapLayer)instance).IsStoreInitialized;
		}
	}
	/// <summary>
	/// Builds the MapElementsLayer descriptor by first running MetadataBuilder_268 on it and then
	/// adding MapElements.
	/// </summary>
	internal static class MetadataBuilder_267
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					6, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MapElementsLayer) // type
				);
			// Passing bindableType is what puts the MapLayer properties on this descriptor.
			// Calling the parameterless overload would build and return a separate MapLayer
			// descriptor, and these properties would be lost.
			MetadataBuilder_268.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// MapElements is the only property this type adds; the other five come from the
			// MapLayer builder.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapElementsLayer.MapElementsProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MapElementsLayer();
		}
	}
	/// <summary>
	/// Builds the MapIcon descriptor on top of MetadataBuilder_266, so MapIcon carries the five
	/// MapElement properties plus Location.
	/// </summary>
	internal static class MetadataBuilder_269
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 6 and the MapIcon type apply only when no parent descriptor is passed in.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					6, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MapIcon) // type
				);
			// Seeds the descriptor with the MapElement properties before Location is added. Since
			// MetadataBuilder_266 receives a non-null parent, it adds no MapElement factory.
			MetadataBuilder_266.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Location is a dependency property, so this type needs no accessor methods of its
			// own.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MapIcon.LocationProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MapIcon();
		}
	}
	/// <summary>
	/// Builds the MediaPlayerElement descriptor on MetadataBuilder_175's base. It adds one
	/// read-write plain property and seven dependency properties.
	/// </summary>
	internal static class MetadataBuilder_270
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 138 and the MediaPlayerElement type are used only when this builder starts
			// the chain.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					138, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement) // type
				);
			MetadataBuilder_175.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// TransportControls is given both a getter and a setter, making it the only plain
			// property in this file that bindings can write.
			bindableType.AddProperty("TransportControls", typeof(global::Microsoft.UI.Xaml.Controls.MediaTransportControls), GetTransportControls, SetTransportControls);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.SourceProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.PosterSourceProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.AutoPlayProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.IsFullWindowProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.MediaPlayerProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.AreTransportControlsEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement.StretchProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MediaPlayerElement();
		}
		/// <summary>
		/// Reads the current TransportControls value through the cast instance; the precedence is
		/// ignored.
		/// </summary>
		private static object GetTransportControls(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)instance).TransportControls;
		}
		/// <summary>
		/// The value is cast to MediaTransportControls before it is assigned. A null value passes
		/// the cast and is assigned as null, while a value of another type throws
		/// InvalidCastException. Precedence is ignored.
		/// </summary>
		private static void SetTransportControls(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)instance).TransportControls = (global::Microsoft.UI.Xaml.Controls.MediaTransportControls)value;
		}
	}
	/// <summary>
	/// Builds the MediaPlayerPresenter descriptor on MetadataBuilder_192's base rather than
	/// MetadataBuilder_175's, and adds three dependency properties.
	/// </summary>
	internal static class MetadataBuilder_271
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 118 and the MediaPlayerPresenter type are applied only to a descriptor
			// created here.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					118, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MediaPlayerPresenter) // type
				);
			// The base properties from MetadataBuilder_192 are added before the three presenter
			// properties below.
			MetadataBuilder_192.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerPresenter.MediaPlayerProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerPresenter.StretchProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaPlayerPresenter.IsFullWindowProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MediaPlayerPresenter();
		}
	}
	/// <summary>
	/// Builds the MediaTransportControls descriptor on MetadataBuilder_175's base and adds 29
	/// dependency properties. All of them are registered by field, so this class needs no accessor
	/// methods.
	/// </summary>
	internal static class MetadataBuilder_272
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 159 and the MediaTransportControls type are used only when no parent
			// descriptor is given.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					159, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MediaTransportControls) // type
				);
			MetadataBuilder_175.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			// Each call registers one button-visibility, enable or behaviour switch by its
			// DependencyProperty field.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFullWindowButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsPlaybackRateEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFastRewindEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFastRewindButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFullWindowEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFastForwardEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsCompactProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSeekEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsStopEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsFastForwardButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsStopButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsVolumeButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSeekBarVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsPlaybackRateButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsZoomEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsZoomButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsVolumeEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSkipBackwardButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsNextTrackButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.FastPlayFallbackBehaviourProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSkipForwardEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsPreviousTrackButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSkipForwardButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsSkipBackwardEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.ShowAndHideAutomaticallyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsRepeatButtonVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsRepeatEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsCompactOverlayEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MediaTransportControls.IsCompactOverlayButtonVisibleProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MediaTransportControls();
		}
	}
	/// <summary>
	/// Builds the MenuBar descriptor on MetadataBuilder_175's base with a single Items dependency
	/// property.
	/// </summary>
	internal static class MetadataBuilder_273
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 131 and the MenuBar type apply only to a descriptor created here.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					131, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MenuBar) // type
				);
			MetadataBuilder_175.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MenuBar.ItemsProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MenuBar();
		}
	}
	/// <summary>
	/// Builds the MenuBarItem descriptor in the same way as MenuBar, adding Items and Title.
	/// </summary>
	internal static class MetadataBuilder_274
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			return Build(null!);
		}
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// The id 132 and the MenuBarItem type apply only to a descriptor created here.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
					132, // typeId
					typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem) // type
				);
			MetadataBuilder_175.Build(bindableType);
			if (parent == null)
			{
				bindableType.AddActivator(CreateInstance);
			}
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MenuBarItem.ItemsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.Controls.MenuBarItem.TitleProperty);
			return bindableType;
		}
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.Controls.MenuBarItem();
		}
	}
}
