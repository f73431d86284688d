#pragma warning disable 105
using System;
using System.Diagnostics.CodeAnalysis;
using Uno.Extensions;
#if IS_UNO || HAS_UNO
using Uno.UI;
#endif
using Uno.UI.DataBinding;
using Uno.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using IRawElementProviderSimple = Microsoft.UI.Xaml.Automation.Provider.IRawElementProviderSimple;

namespace IxvoTia
{
	internal static class MetadataBuilder_125
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PersonPictureAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_126
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PickerFlyoutPresenterAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_127
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PipsPagerAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_128
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(15, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer));
			MetadataBuilder_077.Build(result);
			result.AddProperty("CanSelectMultiple", typeof(bool), Get_CanSelectMultiple, null);
			result.AddProperty("IsSelectionRequired", typeof(bool), Get_IsSelectionRequired, null);
			result.AddProperty("HorizontallyScrollable", typeof(bool), Get_HorizontallyScrollable, null);
			result.AddProperty("VerticallyScrollable", typeof(bool), Get_VerticallyScrollable, null);
			result.AddProperty("HorizontalScrollPercent", typeof(double), Get_HorizontalScrollPercent, null);
			result.AddProperty("VerticalScrollPercent", typeof(double), Get_VerticalScrollPercent, null);
			result.AddProperty("HorizontalViewSize", typeof(double), Get_HorizontalViewSize, null);
			result.AddProperty("VerticalViewSize", typeof(double), Get_VerticalViewSize, null);
			return result;
			
			static object Get_CanSelectMultiple(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).CanSelectMultiple;
			}
			static object Get_IsSelectionRequired(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).IsSelectionRequired;
			}
			static object Get_HorizontallyScrollable(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).HorizontallyScrollable;
			}
			static object Get_VerticallyScrollable(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).VerticallyScrollable;
			}
			static object Get_HorizontalScrollPercent(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).HorizontalScrollPercent;
			}
			static object Get_VerticalScrollPercent(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).VerticalScrollPercent;
			}
			static object Get_HorizontalViewSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).HorizontalViewSize;
			}
			static object Get_VerticalViewSize(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer)instance).VerticalViewSize;
			}
		}
	}
	internal static class MetadataBuilder_129
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PivotItemAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_130
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(10, typeof(global::Microsoft.UI.Xaml.Automation.Peers.PivotItemDataAutomationPeer));
			MetadataBuilder_081.Build(result);
			result.AddProperty("IsSelected", typeof(bool), Get_IsSelected, null);
			result.AddProperty("SelectionContainer", typeof(global::Microsoft.UI.Xaml.Automation.Provider.IRawElementProviderSimple), Get_SelectionContainer, null);
			return result;
			
			static object Get_IsSelected(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotItemDataAutomationPeer)instance).IsSelected;
			}
			static object Get_SelectionContainer(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.PivotItemDataAutomationPeer)instance).SelectionContainer;
			}
		}
	}
	internal static class MetadataBuilder_131
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(13, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ProgressBarAutomationPeer));
			MetadataBuilder_073.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_132
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(13, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer));
			MetadataBuilder_058.Build(result);
			result.AddProperty("IsReadOnly", typeof(bool), Get_IsReadOnly, null);
			result.AddProperty("Minimum", typeof(double), Get_Minimum, null);
			result.AddProperty("Maximum", typeof(double), Get_Maximum, null);
			result.AddProperty("Value", typeof(double), Get_Value, null);
			result.AddProperty("SmallChange", typeof(double), Get_SmallChange, null);
			result.AddProperty("LargeChange", typeof(double), Get_LargeChange, null);
			return result;
			
			static object Get_IsReadOnly(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).IsReadOnly;
			}
			static object Get_Minimum(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).Minimum;
			}
			static object Get_Maximum(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).Maximum;
			}
			static object Get_Value(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).Value;
			}
			static object Get_SmallChange(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).SmallChange;
			}
			static object Get_LargeChange(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer)instance).LargeChange;
			}
		}
	}
	internal static class MetadataBuilder_133
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(10, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RadioButtonAutomationPeer));
			MetadataBuilder_065.Build(result);
			result.AddProperty("IsSelected", typeof(bool), Get_IsSelected, null);
			result.AddProperty("SelectionContainer", typeof(global::Microsoft.UI.Xaml.Automation.Provider.IRawElementProviderSimple), Get_SelectionContainer, null);
			return result;
			
			static object Get_IsSelected(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.RadioButtonAutomationPeer)instance).IsSelected;
			}
			static object Get_SelectionContainer(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.RadioButtonAutomationPeer)instance).SelectionContainer;
			}
		}
	}
	internal static class MetadataBuilder_134
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RadioButtonsAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_135
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RatingControlAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_136
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RepeatButtonAutomationPeer));
			MetadataBuilder_063.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_137
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RepeaterAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
	internal static class MetadataBuilder_138
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RichEditBoxAutomationPeer));
			MetadataBuilder_058.Build(result);
			result.AddProperty("Value", typeof(string), Get_Value, null);
			result.AddProperty("IsReadOnly", typeof(bool), Get_IsReadOnly, null);
			return result;
			
			static object Get_Value(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.RichEditBoxAutomationPeer)instance).Value;
			}
			static object Get_IsReadOnly(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			{
				return ((global::Microsoft.UI.Xaml.Automation.Peers.RichEditBoxAutomationPeer)instance).IsReadOnly;
			}
		}
	}
	internal static class MetadataBuilder_139
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build()
			=> Build(null);
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(Uno.UI.DataBinding.BindableType parent)
		{
			var result = parent ?? new Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.RichTextBlockAutomationPeer));
			MetadataBuilder_058.Build(result);
			return result;
		}
	}
}
