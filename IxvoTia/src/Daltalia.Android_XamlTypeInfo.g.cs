using System;
using System.Collections.Frozen;
using Microsoft.UI.Xaml.Markup;
using Uno.UI;
using Uno.UI.Xaml.Controls;
using Uno.UI.Xaml.Controls.Primitives;
using Uno.UI.Xaml.Core;
using Uno.UI.Xaml.Input;
using Uno.UI.Xaml.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Path = System.IO.Path;
using Microsoft.UI.Xaml.Shapes;

namespace IxvoTia
{
	internal static class MetadataBuilder_549
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(17, typeof(global::Microsoft.UI.Xaml.Media.Animation.FadeInThemeAnimation));
			MetadataBuilder_532.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.FadeInThemeAnimation.TargetNameProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.FadeInThemeAnimation();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_550
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(17, typeof(global::Microsoft.UI.Xaml.Media.Animation.FadeOutThemeAnimation));
			MetadataBuilder_532.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.FadeOutThemeAnimation.TargetNameProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.FadeOutThemeAnimation();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_551
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Media.Animation.KeySpline));
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty("ControlPoint1", typeof(global::Windows.Foundation.Point), GetControlPoint1, SetControlPoint1);
			that.AddProperty("ControlPoint2", typeof(global::Windows.Foundation.Point), GetControlPoint2, SetControlPoint2);
			that.AddProperty("Dispatcher", typeof(global::Windows.UI.Core.CoreDispatcher), GetDispatcher, null);
			that.AddProperty("DispatcherQueue", typeof(global::Microsoft.UI.Dispatching.DispatcherQueue), GetDispatcherQueue, null);
			that.AddProperty("IsStoreInitialized", typeof(bool), GetIsStoreInitialized, null);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.KeySpline.DataContextProperty);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.KeySpline.TemplatedParentProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.KeySpline();

			static object GetControlPoint1(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).ControlPoint1;

			static void SetControlPoint1(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				if (value != null)
				{
					((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).ControlPoint1 = (global::Windows.Foundation.Point)value;
				}
			}

			static object GetControlPoint2(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).ControlPoint2;

			static void SetControlPoint2(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)
			{
				if (value != null)
				{
					((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).ControlPoint2 = (global::Windows.Foundation.Point)value;
				}
			}

			static object GetDispatcher(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).Dispatcher;

			static object GetDispatcherQueue(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).DispatcherQueue;

			static object GetIsStoreInitialized(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.KeySpline)instance).IsStoreInitialized;
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_552
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Media.Animation.LinearColorKeyFrame));
			MetadataBuilder_525.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.LinearColorKeyFrame();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_553
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Media.Animation.LinearDoubleKeyFrame));
			MetadataBuilder_527.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.LinearDoubleKeyFrame();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_554
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Media.Animation.LinearPointKeyFrame));
			MetadataBuilder_531.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.LinearPointKeyFrame();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_555
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(6, typeof(global::Microsoft.UI.Xaml.Media.Animation.NavigationThemeTransition));
			MetadataBuilder_509.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.NavigationThemeTransition.DefaultNavigationTransitionInfoProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.NavigationThemeTransition();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_556
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(13, typeof(global::Microsoft.UI.Xaml.Media.Animation.ObjectAnimationUsingKeyFrames));
			MetadataBuilder_516.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty("KeyFrames", typeof(global::Microsoft.UI.Xaml.Media.Animation.ObjectKeyFrameCollection), GetKeyFrames, null);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.ObjectAnimationUsingKeyFrames.EnableDependentAnimationProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.ObjectAnimationUsingKeyFrames();

			static object GetKeyFrames(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.ObjectAnimationUsingKeyFrames)instance).KeyFrames;
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_557
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(5, typeof(global::Microsoft.UI.Xaml.Media.Animation.ObjectKeyFrameCollection));
			MetadataBuilder_039.Build(that);
			return that;
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_558
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(6, typeof(global::Microsoft.UI.Xaml.Media.Animation.PaneThemeTransition));
			MetadataBuilder_509.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PaneThemeTransition.EdgeProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.PaneThemeTransition();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_559
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(16, typeof(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation));
			MetadataBuilder_516.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation.ByProperty);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation.EasingFunctionProperty);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation.EnableDependentAnimationProperty);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation.FromProperty);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimation.ToProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.PointAnimation();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_560
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(13, typeof(global::Microsoft.UI.Xaml.Media.Animation.PointAnimationUsingKeyFrames));
			MetadataBuilder_516.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty("KeyFrames", typeof(global::Microsoft.UI.Xaml.Media.Animation.PointKeyFrameCollection), GetKeyFrames, null);
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointAnimationUsingKeyFrames.EnableDependentAnimationProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.PointAnimationUsingKeyFrames();

			static object GetKeyFrames(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence) =>
				((global::Microsoft.UI.Xaml.Media.Animation.PointAnimationUsingKeyFrames)instance).KeyFrames;
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_561
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(12, typeof(global::Microsoft.UI.Xaml.Media.Animation.PointerDownThemeAnimation));
			MetadataBuilder_516.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointerDownThemeAnimation.TargetNameProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.PointerDownThemeAnimation();
		}
	}
}
namespace IxvoTia
{
	internal static class MetadataBuilder_562
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var that = parent ?? new global::Uno.UI.DataBinding.BindableType(12, typeof(global::Microsoft.UI.Xaml.Media.Animation.PointerUpThemeAnimation));
			MetadataBuilder_516.Build(that);
			if (parent == null)
			{
				that.AddActivator(CreateInstance);
			}
			that.AddProperty(global::Microsoft.UI.Xaml.Media.Animation.PointerUpThemeAnimation.TargetNameProperty);
			return that;

			static object CreateInstance() => new global::Microsoft.UI.Xaml.Media.Animation.PointerUpThemeAnimation();
		}
	}
}
