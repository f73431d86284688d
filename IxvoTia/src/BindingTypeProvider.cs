/*
 * Builds binding metadata for a set of XAML media types: transforms, brushes, a geometry, shadows
 * and a light. Each static builder fills one BindableType. The parameterless Build creates a new
 * instance for its own type. Build(parent) instead fills an instance handed down by a derived
 * type's builder, which lets a chain of builders collect every inherited property into one object.
 * A builder first runs its base type's builder, then registers an activator only when it owns the
 * instance, then adds its own properties. Dependency properties are passed as DependencyProperty
 * objects. Plain CLR properties are passed as a name, a type and getter/setter delegates.
 */
using System;
using Uno.UI.DataBinding;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

#pragma warning disable CS0105
#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0612
#pragma warning disable CS1574
#pragma warning disable CS1591
#pragma warning disable CS8019
#pragma warning disable CS8955
#pragma warning disable

namespace IxvoTia
{
	/// <summary>
	/// BindableType for RectangleGeometry.
	/// </summary>
	internal static class MetadataBuilder_494
	{
		/// <summary>
		/// Standalone entry point: passing null makes Build(parent) allocate a new
		/// RectangleGeometry descriptor and attach its activator.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		/// <summary>
		/// Fills either a fresh descriptor or the one a derived builder supplies, and returns that
		/// same instance, so a caller in a chain gets back the object it passed in.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Reusing the caller's instance is what lets inherited properties accumulate in one
			// place; the constructor arguments matter only when this builder runs standalone.
			var type = parent ?? new BindableType(8, typeof(RectangleGeometry));

			// Base bindable type
			MetadataBuilder_469.Build(type);

			// The activator belongs only to the type the descriptor was made for; when a derived
			// builder supplies the instance, this is skipped so the base type's constructor is
			// never registered for the derived type.
			if (parent == null)
			{
				type.AddActivator(CreateInstance);
			}

			// RectangleGeometry property bindings
			type.AddProperty(RectangleGeometry.RectProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate: each call returns a new RectangleGeometry built with its
		/// parameterless constructor.
		/// </summary>
		private static object CreateInstance() => new RectangleGeometry();
	}

	/// <summary>
	/// BindableType for RotateTransform.
	/// </summary>
	internal static class MetadataBuilder_495
	{
		/// <summary>
		/// Same standalone-versus-chained split as the other builders: null here means
		/// RotateTransform owns the descriptor.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// The base call below runs before the activator and own properties are added, so
			// inherited entries are registered first. MetadataBuilder_464 is the same base builder
			// used by ScaleTransform, SkewTransform, TransformGroup and TranslateTransform.
			var type = parent ?? new BindableType(9, typeof(RotateTransform));

			// Base bindable type
			MetadataBuilder_464.Build(type);

			// Skipped when a further-derived builder passes its own descriptor, which keeps
			// RotateTransform's constructor out of that type's metadata.
			if (parent == null)
			{
				type.AddActivator(CreateInstance);
			}

			// RotateTransform property bindings
			type.AddProperty(RotateTransform.CenterYProperty);
			// Entries given as DependencyProperty objects carry no getter or setter delegates,
			// unlike the named CLR entries in the Shadow builder below.
			type.AddProperty(RotateTransform.CenterXProperty);
			type.AddProperty(RotateTransform.AngleProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new RotateTransform on each call.
		/// </summary>
		private static object CreateInstance() => new RotateTransform();
	}

	/// <summary>
	/// BindableType for ScaleTransform.
	/// </summary>
	internal static class MetadataBuilder_496
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Built exactly like RotateTransform, with the same base builder and the same
			// activator rule; only the property list differs.
			var type = parent ?? new BindableType(10, typeof(ScaleTransform));

			// Base bindable type
			MetadataBuilder_464.Build(type);

			if (parent == null)
			{
				// Runs only for a standalone build, so a ScaleTransform constructor is never
				// attached to a descriptor owned by another type.
				type.AddActivator(CreateInstance);
			}

			// ScaleTransform property bindings
			type.AddProperty(ScaleTransform.CenterYProperty);
			type.AddProperty(ScaleTransform.CenterXProperty);
			type.AddProperty(ScaleTransform.ScaleXProperty);
			type.AddProperty(ScaleTransform.ScaleYProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new ScaleTransform on each call.
		/// </summary>
		private static object CreateInstance() => new ScaleTransform();
	}

	/// <summary>
	/// BindableType for Shadow.
	/// </summary>
	internal static class MetadataBuilder_497
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// No base builder is called here, so this builder adds DataContext, TemplatedParent
			// and the dispatcher members itself. ThemeShadow's builder reuses this one to obtain
			// them.
			var type = parent ?? new BindableType(5, typeof(Shadow));

			if (parent == null)
			{
				// When ThemeShadow's builder calls in with its own descriptor, this is skipped, so
				// a descriptor for ThemeShadow never receives a Shadow activator.
				type.AddActivator(CreateInstance);
			}

			// Shadow property bindings
			type.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
			// A null setter registers the entry as read-only. Dispatcher, DispatcherQueue and
			// IsStoreInitialized can be read through bindings but never written.
			type.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
			type.AddProperty("IsStoreInitialized", typeof(bool), GetIsStoreInitialized, null);
			type.AddProperty(Shadow.DataContextProperty);
			type.AddProperty(Shadow.TemplatedParentProperty);

			return type;
		}

		private static object CreateInstance() => new Shadow();

		/// <summary>
		/// Getters ignore the precedence argument and cast the instance directly, so an object that
		/// is not a Shadow throws InvalidCastException here.
		/// </summary>
		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence) => ((Shadow)instance).Dispatcher;

		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence) => ((Shadow)instance).DispatcherQueue;

		/// <summary>
		/// The bool result is boxed into object on each read.
		/// </summary>
		private static object GetIsStoreInitialized(object instance, DependencyPropertyValuePrecedences? precedence) => ((Shadow)instance).IsStoreInitialized;
	}

	/// <summary>
	/// BindableType for SkewTransform.
	/// </summary>
	internal static class MetadataBuilder_498
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Same pattern as RotateTransform: an own descriptor when standalone,
			// MetadataBuilder_464 for inherited entries, then the four SkewTransform properties.
			var type = parent ?? new BindableType(10, typeof(SkewTransform));

			// Base bindable type
			MetadataBuilder_464.Build(type);

			if (parent == null)
			{
				// Only a standalone SkewTransform build gets this activator.
				type.AddActivator(CreateInstance);
			}

			// SkewTransform property bindings
			type.AddProperty(SkewTransform.CenterYProperty);
			type.AddProperty(SkewTransform.CenterXProperty);
			type.AddProperty(SkewTransform.AngleXProperty);
			type.AddProperty(SkewTransform.AngleYProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new SkewTransform on each call.
		/// </summary>
		private static object CreateInstance() => new SkewTransform();
	}

	/// <summary>
	/// BindableType for SolidColorBrush.
	/// </summary>
	internal static class MetadataBuilder_499
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// The base builder here is MetadataBuilder_457, which TileBrush's builder also uses,
			// so both brushes receive the same inherited entries.
			var type = parent ?? new BindableType(9, typeof(SolidColorBrush));

			// Base bindable type
			MetadataBuilder_457.Build(type);

			if (parent == null)
			{
				// Skipped when a derived builder supplies the descriptor.
				type.AddActivator(CreateInstance);
			}

			// SolidColorBrush property bindings
			type.AddProperty(SolidColorBrush.ColorProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new SolidColorBrush on each call.
		/// </summary>
		private static object CreateInstance() => new SolidColorBrush();
	}

	/// <summary>
	/// BindableType for ThemeShadow.
	/// </summary>
	internal static class MetadataBuilder_500
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Chains to the Shadow builder with this descriptor. Shadow's Dispatcher,
			// DispatcherQueue, IsStoreInitialized, DataContext and TemplatedParent entries end up
			// in ThemeShadow's metadata, and Shadow's activator is skipped because parent is
			// non-null there.
			var type = parent ?? new BindableType(6, typeof(ThemeShadow));

			// Base bindable type
			MetadataBuilder_497.Build(type);

			if (parent == null)
			{
				// This is the only activator the chained ThemeShadow descriptor receives.
				type.AddActivator(CreateInstance);
			}

			// ThemeShadow property bindings
			type.AddProperty("Receivers", typeof(global::Microsoft.UI.Xaml.UIElementWeakCollection), GetReceivers, null);

			return type;
		}

		private static object CreateInstance() => new ThemeShadow();

		/// <summary>
		/// Read-only entry: the getter casts the instance to ThemeShadow and returns its Receivers
		/// collection, and no setter is registered.
		/// </summary>
		private static object GetReceivers(object instance, DependencyPropertyValuePrecedences? precedence) => ((ThemeShadow)instance).Receivers;
	}

	/// <summary>
	/// BindableType for TileBrush.
	/// </summary>
	internal static class MetadataBuilder_501
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Unlike the other builders, this one never calls AddActivator, whether or not a
			// parent is given. It fills only the property map, on top of the entries added by
			// MetadataBuilder_457.
			var type = parent ?? new BindableType(11, typeof(TileBrush));

			// Base bindable type
			MetadataBuilder_457.Build(type);

			// TileBrush property bindings
			type.AddProperty(TileBrush.AlignmentXProperty);
			type.AddProperty(TileBrush.AlignmentYProperty);
			type.AddProperty(TileBrush.StretchProperty);

			// The returned descriptor offers the AlignmentX, AlignmentY and Stretch properties
			// plus the inherited ones, but no constructor.
			return type;
		}
	}

	/// <summary>
	/// BindableType for TransformGroup.
	/// </summary>
	internal static class MetadataBuilder_502
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Besides the base entries from MetadataBuilder_464, this adds one named CLR entry,
			// Value, and one dependency property, Children.
			var type = parent ?? new BindableType(8, typeof(TransformGroup));

			// Base bindable type
			MetadataBuilder_464.Build(type);

			if (parent == null)
			{
				// Only a standalone TransformGroup build gets this activator.
				type.AddActivator(CreateInstance);
			}

			// TransformGroup property bindings
			type.AddProperty("Value", typeof(global::Microsoft.UI.Xaml.Media.Matrix), GetValue, null);
			type.AddProperty(TransformGroup.ChildrenProperty);

			return type;
		}

		private static object CreateInstance() => new TransformGroup();

		/// <summary>
		/// Backs the read-only Value entry; with no setter registered, bindings can read the Matrix
		/// but cannot assign it.
		/// </summary>
		private static object GetValue(object instance, DependencyPropertyValuePrecedences? precedence) => ((TransformGroup)instance).Value;
	}

	/// <summary>
	/// BindableType for TranslateTransform.
	/// </summary>
	internal static class MetadataBuilder_503
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Same chain as the other transforms, through MetadataBuilder_464, followed by the X
			// and Y dependency properties.
			var type = parent ?? new BindableType(8, typeof(TranslateTransform));

			// Base bindable type
			MetadataBuilder_464.Build(type);

			if (parent == null)
			{
				// Skipped when a derived builder supplies the descriptor.
				type.AddActivator(CreateInstance);
			}

			// TranslateTransform property bindings
			type.AddProperty(TranslateTransform.XProperty);
			type.AddProperty(TranslateTransform.YProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new TranslateTransform on each call.
		/// </summary>
		private static object CreateInstance() => new TranslateTransform();
	}

	/// <summary>
	/// BindableType for XamlLight.
	/// </summary>
	internal static class MetadataBuilder_504
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Like Shadow, no base builder is called. DataContext, TemplatedParent and the
			// dispatcher members are registered directly alongside CompositionLight.
			var type = parent ?? new BindableType(6, typeof(XamlLight));

			if (parent == null)
			{
				type.AddActivator(CreateInstance);
			}

			// XamlLight property bindings
			type.AddProperty("CompositionLight", typeof(global::Microsoft.UI.Composition.CompositionLight), GetCompositionLight, SetCompositionLight);
			// CompositionLight, registered just above, is the only named entry in this builder
			// with a setter. Dispatcher, DispatcherQueue and IsStoreInitialized get null and stay
			// read-only.
			type.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
			type.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
			type.AddProperty("IsStoreInitialized", typeof(bool), GetIsStoreInitialized, null);
			type.AddProperty(XamlLight.DataContextProperty);
			type.AddProperty(XamlLight.TemplatedParentProperty);

			return type;
		}

		private static object CreateInstance() => new XamlLight();

		/// <summary>
		/// Getter ignores precedence and casts the instance, so a non-XamlLight object throws
		/// InvalidCastException.
		/// </summary>
		private static object GetCompositionLight(object instance, DependencyPropertyValuePrecedences? precedence) => ((XamlLight)instance).CompositionLight;

		/// <summary>
		/// The value is cast before assignment. A value of another type throws
		/// InvalidCastException, while null passes the reference cast and is assigned as is.
		/// </summary>
		private static void SetCompositionLight(object instance, object value, DependencyPropertyValuePrecedences? precedence) => ((XamlLight)instance).CompositionLight = (global::Microsoft.UI.Composition.CompositionLight)value;

		private static object GetDispatcher(object instance, DependencyPropertyValuePrecedences? precedence) => ((XamlLight)instance).Dispatcher;

		private static object GetDispatcherQueue(object instance, DependencyPropertyValuePrecedences? precedence) => ((XamlLight)instance).DispatcherQueue;

		/// <summary>
		/// The bool result is boxed into object on each read.
		/// </summary>
		private static object GetIsStoreInitialized(object instance, DependencyPropertyValuePrecedences? precedence) => ((XamlLight)instance).IsStoreInitialized;
	}

	/// <summary>
	/// BindableType for RevealBrush.
	/// </summary>
	internal static class MetadataBuilder_506
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// The base builder here is MetadataBuilder_456, not the MetadataBuilder_457 used by
			// SolidColorBrush and TileBrush. RevealBackgroundBrush and RevealBorderBrush both
			// chain through this builder.
			var type = parent ?? new BindableType(11, typeof(RevealBrush));

			// Base bindable type
			MetadataBuilder_456.Build(type);

			if (parent == null)
			{
				// When either Reveal subtype builder passes its descriptor, this is skipped, so
				// those descriptors never get a RevealBrush activator.
				type.AddActivator(CreateInstance);
			}

			// RevealBrush property bindings
			type.AddProperty(RevealBrush.ColorProperty);

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new RevealBrush on each call.
		/// </summary>
		private static object CreateInstance() => new RevealBrush();
	}

	/// <summary>
	/// BindableType for RevealBackgroundBrush.
	/// </summary>
	internal static class MetadataBuilder_505
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Chains to the RevealBrush builder with this descriptor, which itself chains to
			// MetadataBuilder_456.
			var type = parent ?? new BindableType(11, typeof(RevealBackgroundBrush));

			// Base bindable type
			MetadataBuilder_506.Build(type);

			// The only step this builder adds beyond the chain; Color and every other property
			// arrive through MetadataBuilder_506.
			if (parent == null)
			{
				type.AddActivator(CreateInstance);
			}

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new RevealBackgroundBrush on each call.
		/// </summary>
		private static object CreateInstance() => new RevealBackgroundBrush();
	}

	/// <summary>
	/// BindableType for RevealBorderBrush.
	/// </summary>
	internal static class MetadataBuilder_507
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			// Identical in shape to the RevealBackgroundBrush builder; the two differ only in
			// target type and activator.
			var type = parent ?? new BindableType(11, typeof(RevealBorderBrush));

			// Base bindable type
			MetadataBuilder_506.Build(type);

			if (parent == null)
			{
				// Attached only when this builder owns the descriptor, mirroring the rule in every
				// other builder here except TileBrush.
				type.AddActivator(CreateInstance);
			}

			return type;
		}

		/// <summary>
		/// Activator delegate producing a new RevealBorderBrush on each call.
		/// </summary>
		private static object CreateInstance() => new RevealBorderBrush();
	}
}
