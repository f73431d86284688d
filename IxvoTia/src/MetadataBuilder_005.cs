/*
 * Describes UIElement to Uno's data-binding layer. Build fills an Uno BindableType with the
 * element's members so that binding code can get and set them through the delegates registered
 * here. Plain CLR properties are registered by name, type, getter and optional setter, and each
 * accessor is a static method that casts the untyped instance to UIElement. Dependency properties
 * are registered by passing their DependencyProperty field. When Build is given a parent
 * BindableType, it adds the same members to that object instead of creating one, so a derived
 * type's builder can carry UIElement's members in its own metadata. The methods keep no state.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace IxvoTia
{
	/// <summary>
	/// Static and stateless, so Build can be called any number of times. Each call yields a
	/// separate BindableType unless a parent is passed in.
	/// </summary>
	internal static class MetadataBuilder_005
	{
		/// <summary>
		/// Creates a BindableType instance for this type.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
		{
			// Passing null makes the overload below create a fresh BindableType for UIElement
			// itself and give it an activator.
			return Build(null);
		}

		/// <summary>
		/// Creates a BindableType instance for this type, adding the necessary.
		/// If a parent type is provided, the resulting BindableType represents an inheritance.
		/// </summary>
		/// <param name="parent">Parent type (in case of inheritance)</param>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType? parent)
		{
			// With a parent, no new object is made, and the parent's own constructor arguments
			// stay as they were. Only a fresh instance gets the number shown here and UIElement as
			// its type.
			var bindableType = parent ?? new global::Uno.UI.DataBinding.BindableType(
				72,
				typeof(global::Microsoft.UI.Xaml.UIElement));

			// The activator is added only to a BindableType created in this method. A parent
			// supplied by a derived type's builder is left to that builder, so it is not given a
			// factory that would make a plain UIElement.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			// Each registration pairs a name and CLR type with static accessors from this class.
			// The binding layer can then read or write the member on any UIElement through the
			// delegates alone.
			bindableType.AddProperty(
				"CenterPoint",
				typeof(global::System.Numerics.Vector3),
				GetCenterPoint,
				SetCenterPoint);
			bindableType.AddProperty(
				"OpacityTransition",
				typeof(global::Microsoft.UI.Xaml.ScalarTransition),
				GetOpacityTransition,
				SetOpacityTransition);
			bindableType.AddProperty(
				"RasterizationScale",
				typeof(double),
				GetRasterizationScale,
				SetRasterizationScale);
			bindableType.AddProperty(
				"Rotation",
				typeof(float),
				GetRotation,
				SetRotation);
			bindableType.AddProperty(
				"RotationAxis",
				typeof(global::System.Numerics.Vector3),
				GetRotationAxis,
				SetRotationAxis);
			bindableType.AddProperty(
				"RotationTransition",
				typeof(global::Microsoft.UI.Xaml.ScalarTransition),
				GetRotationTransition,
				SetRotationTransition);
			bindableType.AddProperty(
				"Scale",
				typeof(global::System.Numerics.Vector3),
				GetScale,
				SetScale);
			bindableType.AddProperty(
				"ScaleTransition",
				typeof(global::Microsoft.UI.Xaml.Vector3Transition),
				GetScaleTransition,
				SetScaleTransition);
			bindableType.AddProperty(
				"TransformMatrix",
				typeof(global::System.Numerics.Matrix4x4),
				GetTransformMatrix,
				SetTransformMatrix);
			bindableType.AddProperty(
				"TranslationTransition",
				typeof(global::Microsoft.UI.Xaml.Vector3Transition),
				GetTranslationTransition,
				SetTranslationTransition);
			// A null setter marks the member as read-only for binding. DesiredSize, ActualSize,
			// ActualOffset, RenderSize, KeyboardAccelerators, Handle, Dispatcher and
			// DispatcherQueue are registered this way.
			bindableType.AddProperty(
				"DesiredSize",
				typeof(global::Windows.Foundation.Size),
				GetDesiredSize,
				null);
			bindableType.AddProperty(
				"ActualSize",
				typeof(global::System.Numerics.Vector2),
				GetActualSize,
				null);
			bindableType.AddProperty(
				"ActualOffset",
				typeof(global::System.Numerics.Vector3),
				GetActualOffset,
				null);
			// Translation keeps both accessors, unlike the read-only size and offset entries
			// around it, so bindings may assign it.
			bindableType.AddProperty(
				"Translation",
				typeof(global::System.Numerics.Vector3),
				GetTranslation,
				SetTranslation);
			bindableType.AddProperty(
				"RenderSize",
				typeof(global::Windows.Foundation.Size),
				GetRenderSize,
				null);
			// Only the list reference is exposed, with no setter. Binding code can read the
			// collection and work on its contents but cannot replace it.
			bindableType.AddProperty(
				"KeyboardAccelerators",
				typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Input.KeyboardAccelerator>),
				GetKeyboardAccelerators,
				null);
			// The native integer is returned boxed as an nint, and bindings cannot assign it.
			bindableType.AddProperty(
				"Handle",
				typeof(nint),
				GetHandle,
				null);
			// XamlRoot is one of the few reference-typed members here with a setter. Its setter
			// passes null straight through rather than skipping it.
			bindableType.AddProperty(
				"XamlRoot",
				typeof(global::Microsoft.UI.Xaml.XamlRoot),
				GetXamlRoot,
				SetXamlRoot);
			bindableType.AddProperty(
				"Dispatcher",
				typeof(global::Windows.UI.Core.CoreDispatcher),
				GetDispatcher,
				null);
			bindableType.AddProperty(
				"DispatcherQueue",
				typeof(global::Microsoft.UI.Dispatching.DispatcherQueue),
				GetDispatcherQueue,
				null);
			// From here on, members are registered through their DependencyProperty fields, which
			// already carry name, type and default. No accessor methods are needed for them.
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.AccessKeyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.AccessKeyScopeOwnerProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.CacheModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.CompositeModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ExitDisplayModeOnAccessKeyInvokedProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.HighContrastAdjustmentProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsAccessKeyScopeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsDoubleTapEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsHoldingEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsRightTapEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsTapEnabledProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyTipHorizontalOffsetProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyTipPlacementModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyTipTargetProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyTipVerticalOffsetProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.LightsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ProjectionProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.Transform3DProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.UseLayoutRoundingProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ShadowProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ClipProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.RenderTransformProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.RenderTransformOriginProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusKeyboardNavigationProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusDownNavigationStrategyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusLeftNavigationStrategyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusRightNavigationStrategyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusUpNavigationStrategyProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.TabFocusNavigationProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.FocusStateProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsTabStopProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.TabIndexProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusUpProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusDownProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusLeftProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.XYFocusRightProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.UseSystemFocusVisualsProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.CanBeScrollAnchorProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ManipulationModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.CanDragProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.AllowDropProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.PointerCapturesProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.IsHitTestVisibleProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.OpacityProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.VisibilityProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.ContextFlyoutProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyboardAcceleratorPlacementModeProperty);
			bindableType.AddProperty(global::Microsoft.UI.Xaml.UIElement.KeyboardAcceleratorPlacementTargetProperty);

			// The same object that was passed in as parent, or the one created above, is returned
			// as IBindableType.
			return bindableType;
		}

		/// <summary>
		/// Stored as the activator only when Build creates its own BindableType. It returns a new
		/// UIElement boxed as object.
		/// </summary>
		private static object CreateInstance()
		{
			return new global::Microsoft.UI.Xaml.UIElement();
		}

		/// <summary>
		/// Like every getter here, it ignores the precedence argument and reads the current
		/// property value. A Vector3 comes back boxed, and an instance that is not a UIElement
		/// throws InvalidCastException at the cast.
		/// </summary>
		private static object GetCenterPoint(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).CenterPoint;
		}

		/// <summary>
		/// The precedence argument is ignored, so the value is assigned directly to the CLR
		/// property regardless of the precedence a caller asks for.
		/// </summary>
		private static void SetCenterPoint(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			// Unboxing null to a value type throws, so a null value is skipped and the property
			// keeps its current value. A value boxed as another type, such as a Vector2, still
			// throws InvalidCastException.
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).CenterPoint = (global::System.Numerics.Vector3)value;
			}
		}

		private static object GetOpacityTransition(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).OpacityTransition;
		}

		/// <summary>
		/// There is no null check, because a null reference casts to ScalarTransition without
		/// error. Passing null therefore assigns null to OpacityTransition.
		/// </summary>
		private static void SetOpacityTransition(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.UIElement)instance).OpacityTransition = (global::Microsoft.UI.Xaml.ScalarTransition)value;
		}

		private static object GetRasterizationScale(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).RasterizationScale;
		}

		/// <summary>
		/// The unboxing needs an exact boxed double. A boxed double 1.5 is assigned, but a boxed
		/// int 2 throws InvalidCastException, because unboxing does not convert numeric types.
		/// </summary>
		private static void SetRasterizationScale(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).RasterizationScale = (double)value;
			}
		}

		/// <summary>
		/// The float is returned boxed, so callers that compare it against a boxed double will not
		/// find it equal.
		/// </summary>
		private static object GetRotation(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).Rotation;
		}

		/// <summary>
		/// A boxed float 90f is unboxed and assigned. A boxed double 90.0 throws
		/// InvalidCastException, and null leaves Rotation unchanged.
		/// </summary>
		private static void SetRotation(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).Rotation = (float)value;
			}
		}

		private static object GetRotationAxis(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).RotationAxis;
		}

		private static void SetRotationAxis(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).RotationAxis = (global::System.Numerics.Vector3)value;
			}
		}

		private static object GetRotationTransition(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).RotationTransition;
		}

		/// <summary>
		/// Works like SetOpacityTransition. A null value clears RotationTransition, and any object
		/// other than a ScalarTransition throws InvalidCastException.
		/// </summary>
		private static void SetRotationTransition(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.UIElement)instance).RotationTransition = (global::Microsoft.UI.Xaml.ScalarTransition)value;
		}

		private static object GetScale(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).Scale;
		}

		/// <summary>
		/// The same null-skip rule as the other value-typed setters applies here. Only a boxed
		/// Vector3 is accepted.
		/// </summary>
		private static void SetScale(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).Scale = (global::System.Numerics.Vector3)value;
			}
		}

		private static object GetScaleTransition(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).ScaleTransition;
		}

		/// <summary>
		/// The value must be a Vector3Transition or null. A null value removes the transition,
		/// since the reference cast accepts it.
		/// </summary>
		private static void SetScaleTransition(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.UIElement)instance).ScaleTransition = (global::Microsoft.UI.Xaml.Vector3Transition)value;
		}

		private static object GetTransformMatrix(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).TransformMatrix;
		}

		/// <summary>
		/// Matrix4x4 is a struct, so a null value is skipped instead of unboxed. Any other boxed
		/// type throws InvalidCastException.
		/// </summary>
		private static void SetTransformMatrix(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).TransformMatrix = (global::System.Numerics.Matrix4x4)value;
			}
		}

		private static object GetTranslationTransition(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).TranslationTransition;
		}

		/// <summary>
		/// A null value passes the reference cast and clears TranslationTransition, with no check
		/// in between.
		/// </summary>
		private static void SetTranslationTransition(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.UIElement)instance).TranslationTransition = (global::Microsoft.UI.Xaml.Vector3Transition)value;
		}

		/// <summary>
		/// The getter has no setter counterpart. It reports whatever DesiredSize the element holds
		/// at the moment it is read, boxed as a Size.
		/// </summary>
		private static object GetDesiredSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).DesiredSize;
		}

		private static object GetActualSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).ActualSize;
		}

		private static object GetActualOffset(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).ActualOffset;
		}

		/// <summary>
		/// The getter pairs with SetTranslation below. It is registered later in Build than most of
		/// the other settable members.
		/// </summary>
		private static object GetTranslation(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).Translation;
		}

		/// <summary>
		/// Unlike the transition setters, this one skips null, because unboxing null into a Vector3
		/// would throw.
		/// </summary>
		private static void SetTranslation(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			if (value != null)
			{
				((global::Microsoft.UI.Xaml.UIElement)instance).Translation = (global::System.Numerics.Vector3)value;
			}
		}

		private static object GetRenderSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).RenderSize;
		}

		/// <summary>
		/// The getter returns the element's own IList instance as is, not a copy made here.
		/// </summary>
		private static object GetKeyboardAccelerators(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).KeyboardAccelerators;
		}

		/// <summary>
		/// The getter boxes the nint, and it has no setter.
		/// </summary>
		private static object GetHandle(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).Handle;
		}

		private static object GetXamlRoot(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).XamlRoot;
		}

		/// <summary>
		/// The instance cast comes first, so an object that is not a UIElement throws
		/// InvalidCastException before the value is examined.
		/// </summary>
		private static void SetXamlRoot(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			((global::Microsoft.UI.Xaml.UIElement)instance).XamlRoot = (global::Microsoft.UI.Xaml.XamlRoot)value;
		}

		/// <summary>
		/// The getter is read-only. It returns the element's CoreDispatcher boxed as object, or
		/// null if the element holds none.
		/// </summary>
		private static object GetDispatcher(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).Dispatcher;
		}

		/// <summary>
		/// The getter is read-only like Dispatcher above. It returns the element's DispatcherQueue
		/// reference unchanged.
		/// </summary>
		private static object GetDispatcherQueue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
		{
			return ((global::Microsoft.UI.Xaml.UIElement)instance).DispatcherQueue;
		}
	}
}
