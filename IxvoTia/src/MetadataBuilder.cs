using System;
using Microsoft.UI.Xaml;

#pragma warning disable 612, 618
#nullable enable
namespace IxvoTia
{
	internal static partial class MetadataBuilder_074
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// When a derived type's builder passes its own BindableType in, that object is reused,
			// so base members are added to it rather than to a separate object. Only a top-level
			// call with no parent creates a new BindableType for ColorSpectrumAutomationPeer. The
			// leading number is passed through as given.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer));
			// The base builder runs before this type's own properties are added. Whatever it
			// registers therefore lands on the same type object first, and anything added below
			// comes after it. Changing this call changes which inherited members the type exposes.
			MetadataBuilder_058.Build(type);
			// The getter delegate is created once and cached in Getters. Later builds reuse the
			// same instance, so the method group is not converted again. The setter is null, so
			// data binding can read this property but has no way to write it.
			type.AddProperty("IsReadOnly", typeof(bool), Getters.IsReadOnly ??= GetIsReadOnly, null);
			// Value is registered as a string. Its getter boxes nothing, but it returns whatever
			// the peer yields, which may be null.
			type.AddProperty("Value", typeof(string), Getters.Value ??= GetValue, null);
			// The returned object is the same one that was passed in as parent, when there was
			// one. Callers that chained this builder get their own object back, now holding the
			// added members.
			return type;
		}

		/// <summary>
		/// The instance must be a ColorSpectrumAutomationPeer, or a type derived from it. Any other
		/// object makes the cast throw InvalidCastException. The precedence argument is ignored,
		/// because the property is read straight off the peer. The bool result is boxed to object.
		/// </summary>
		private static object GetIsReadOnly(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer)instance).IsReadOnly;

		/// <summary>
		/// The same cast rule applies here, with the same InvalidCastException for any other type.
		/// The precedence argument is ignored.
		/// </summary>
		private static object GetValue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer)instance).Value;

		/// <summary>
		/// These fields start out null and are filled on first use by the ??= in Build. Access is
		/// not synchronized, so two builds running at once may each store a delegate. Both
		/// delegates point at the same method, so either one behaves the same.
		/// </summary>
		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsReadOnly;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler Value;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_077
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ItemsControlAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ItemsControlAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ItemsControlAutomationPeer adds no properties of its own. It only inherits what
			// MetadataBuilder_058 registers. It still gets its own type object when it is built
			// directly, rather than through a derived type.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ItemsControlAutomationPeer));
			// This is the only content step. With no AddProperty calls following it, the type's
			// members are exactly those of the base builder.
			MetadataBuilder_058.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_076
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// SelectorAutomationPeer builds on the ItemsControlAutomationPeer chain. The order of
			// registration is: MetadataBuilder_058 first, then MetadataBuilder_077, then the two
			// selection properties below.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer));
			// This call must stay ahead of the AddProperty calls. It keeps the base members
			// registered before the selector-specific ones on the shared object.
			MetadataBuilder_077.Build(type);
			// The property is read-only, since no setter is given. The getter cast requires a
			// SelectorAutomationPeer, or a type derived from it.
			type.AddProperty("CanSelectMultiple", typeof(bool), Getters.CanSelectMultiple ??= GetCanSelectMultiple, null);
			// MetadataBuilder_075 registers IsSelectionRequired again for ComboBoxAutomationPeer
			// on the same object, after this call. How the repeated name is resolved depends on
			// AddProperty.
			type.AddProperty("IsSelectionRequired", typeof(bool), Getters.IsSelectionRequired ??= GetIsSelectionRequired, null);
			return type;
		}

		/// <summary>
		/// This throws InvalidCastException for instances that are not SelectorAutomationPeer.
		/// Precedence is unused. The bool is boxed.
		/// </summary>
		private static object GetCanSelectMultiple(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer)instance).CanSelectMultiple;

		/// <summary>
		/// The same cast and boxing rules apply as for CanSelectMultiple.
		/// </summary>
		private static object GetIsSelectionRequired(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer)instance).IsSelectionRequired;

		/// <summary>
		/// The cached delegates are shared by every build of this class, including builds reached
		/// through derived builders such as MetadataBuilder_075 and MetadataBuilder_086.
		/// </summary>
		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler CanSelectMultiple;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsSelectionRequired;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_075
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ComboBoxAutomationPeer sits at the top of the longest chain shown here. It runs this
			// builder, then MetadataBuilder_076, then MetadataBuilder_077, then
			// MetadataBuilder_058. Each step adds to the one object created here, or to the parent
			// passed in.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(19, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer));
			// The selector members are added first, including IsSelectionRequired. The ten
			// properties below are then added to the same object.
			MetadataBuilder_076.Build(type);
			// IsReadOnly and Value also appear in MetadataBuilder_074, but that builder fills a
			// different type object. Nothing is shared between the two apart from the property
			// names.
			type.AddProperty("IsReadOnly", typeof(bool), Getters.IsReadOnly ??= GetIsReadOnly, null);
			type.AddProperty("Value", typeof(string), Getters.Value ??= GetValue, null);
			// ExpandCollapseState is registered with its enum type. The getter returns the enum
			// value boxed as object.
			type.AddProperty("ExpandCollapseState", typeof(global::Microsoft.UI.Xaml.Automation.ExpandCollapseState), Getters.ExpandCollapseState ??= GetExpandCollapseState, null);
			// This repeats a name already added by MetadataBuilder_076 in the call above. The
			// getter here casts to ComboBoxAutomationPeer rather than to SelectorAutomationPeer.
			// Which registration is used for the name is decided by AddProperty.
			type.AddProperty("IsSelectionRequired", typeof(bool), Getters.IsSelectionRequired ??= GetIsSelectionRequired, null);
			// IsModal and the window properties that follow are read-only bools and enums. Each
			// one has its own cached getter in Getters.
			type.AddProperty("IsModal", typeof(bool), Getters.IsModal ??= GetIsModal, null);
			type.AddProperty("IsTopmost", typeof(bool), Getters.IsTopmost ??= GetIsTopmost, null);
			type.AddProperty("Maximizable", typeof(bool), Getters.Maximizable ??= GetMaximizable, null);
			type.AddProperty("Minimizable", typeof(bool), Getters.Minimizable ??= GetMinimizable, null);
			// InteractionState and VisualState are registered with their enum types. Their getters
			// box the enum value.
			type.AddProperty("InteractionState", typeof(global::Microsoft.UI.Xaml.Automation.WindowInteractionState), Getters.InteractionState ??= GetInteractionState, null);
			type.AddProperty("VisualState", typeof(global::Microsoft.UI.Xaml.Automation.WindowVisualState), Getters.VisualState ??= GetVisualState, null);
			// The same object that entered as parent, or the one created on the first line, is
			// returned with every base and ComboBox member attached.
			return type;
		}

		/// <summary>
		/// Every getter in this class casts to ComboBoxAutomationPeer, so a plain
		/// SelectorAutomationPeer instance throws InvalidCastException here. All of them ignore
		/// precedence.
		/// </summary>
		private static object GetIsReadOnly(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).IsReadOnly;

		private static object GetValue(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).Value;

		/// <summary>
		/// The enum result is boxed to object.
		/// </summary>
		private static object GetExpandCollapseState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).ExpandCollapseState;

		/// <summary>
		/// This getter reads the same-named property that the base builder also exposes, through
		/// the derived cast.
		/// </summary>
		private static object GetIsSelectionRequired(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).IsSelectionRequired;

		private static object GetIsModal(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).IsModal;

		private static object GetIsTopmost(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).IsTopmost;

		private static object GetMaximizable(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).Maximizable;

		private static object GetMinimizable(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).Minimizable;

		/// <summary>
		/// The enum result is boxed. Precedence is not consulted.
		/// </summary>
		private static object GetInteractionState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).InteractionState;

		private static object GetVisualState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer)instance).VisualState;

		/// <summary>
		/// There are ten delegate slots, one per AddProperty call above. Each slot stays null until
		/// Build first runs, and is then reused.
		/// </summary>
		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsReadOnly;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler Value;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler ExpandCollapseState;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsSelectionRequired;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsModal;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsTopmost;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler Maximizable;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler Minimizable;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler InteractionState;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler VisualState;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_078
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ComboBoxItemAutomationPeer inherits only the MetadataBuilder_058 members and adds
			// none of its own.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemAutomationPeer));
			MetadataBuilder_058.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_081
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ItemAutomationPeer is the root of the item chain. MetadataBuilder_080 and
			// MetadataBuilder_079 reach it through parent passing, so their members end up on one
			// object.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(8, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer));
			// The item chain starts from MetadataBuilder_059 rather than MetadataBuilder_058, so
			// it inherits a different base set from the control peers above.
			MetadataBuilder_059.Build(type);
			// Item is registered as object, so binding gets whatever the peer holds, which may be
			// null, without any conversion here.
			type.AddProperty("Item", typeof(object), Getters.Item ??= GetItem, null);
			// The property type is ItemsControlAutomationPeer, which is the same type that
			// MetadataBuilder_077 describes. The returned peer may be null.
			type.AddProperty("ItemsControlAutomationPeer", typeof(global::Microsoft.UI.Xaml.Automation.Peers.ItemsControlAutomationPeer), Getters.ItemsControlAutomationPeer ??= GetItemsControlAutomationPeer, null);
			return type;
		}

		/// <summary>
		/// The cast requires an ItemAutomationPeer, or a type derived from it. Precedence is
		/// unused.
		/// </summary>
		private static object GetItem(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer)instance).Item;

		/// <summary>
		/// The peer reference is returned as is. No boxing occurs, because it is a reference type.
		/// </summary>
		private static object GetItemsControlAutomationPeer(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer)instance).ItemsControlAutomationPeer;

		/// <summary>
		/// These cached delegates are shared by every builder that reaches this class through
		/// parent passing.
		/// </summary>
		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler Item;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler ItemsControlAutomationPeer;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_080
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// SelectorItemAutomationPeer layers onto ItemAutomationPeer. The order is
			// MetadataBuilder_059, then MetadataBuilder_081, then the two selection members below.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(10, typeof(global::Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer));
			// The Item and ItemsControlAutomationPeer members must be present before IsSelected
			// and SelectionContainer are added. This call keeps that order.
			MetadataBuilder_081.Build(type);
			// IsSelected is a read-only bool. It is boxed by its getter.
			type.AddProperty("IsSelected", typeof(bool), Getters.IsSelected ??= GetIsSelected, null);
			// SelectionContainer is typed as IRawElementProviderSimple and may be null. Binding
			// can only read it.
			type.AddProperty("SelectionContainer", typeof(global::Microsoft.UI.Xaml.Automation.Provider.IRawElementProviderSimple), Getters.SelectionContainer ??= GetSelectionContainer, null);
			return type;
		}

		/// <summary>
		/// This throws InvalidCastException for instances that are not SelectorItemAutomationPeer.
		/// Precedence is ignored.
		/// </summary>
		private static object GetIsSelected(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer)instance).IsSelected;

		/// <summary>
		/// The provider reference is passed through without conversion.
		/// </summary>
		private static object GetSelectionContainer(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer)instance).SelectionContainer;

		/// <summary>
		/// Two cached delegate slots are filled on the first Build and reused by
		/// MetadataBuilder_079 and MetadataBuilder_088.
		/// </summary>
		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler IsSelected;
			public static global::Uno.UI.DataBinding.PropertyGetterHandler SelectionContainer;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_079
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemDataAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemDataAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ComboBoxItemDataAutomationPeer adds nothing itself. Its members are exactly those of
			// the selector-item chain.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(10, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemDataAutomationPeer));
			// The whole chain of MetadataBuilder_080, MetadataBuilder_081 and MetadataBuilder_059
			// runs into this one object.
			MetadataBuilder_080.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_082
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DatePickerAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DatePickerAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// DatePickerAutomationPeer inherits only the MetadataBuilder_058 members.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.DatePickerAutomationPeer));
			MetadataBuilder_058.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_083
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DatePickerFlyoutPresenterAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DatePickerFlyoutPresenterAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// DatePickerFlyoutPresenterAutomationPeer has the same shape as
			// DatePickerAutomationPeer: the MetadataBuilder_058 base, with no members of its own.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.DatePickerFlyoutPresenterAutomationPeer));
			MetadataBuilder_058.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_084
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DropDownButtonAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.DropDownButtonAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// DropDownButtonAutomationPeer builds on MetadataBuilder_062, not MetadataBuilder_058.
			// Its inherited set therefore differs from the other control peers here.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(8, typeof(global::Microsoft.UI.Xaml.Automation.Peers.DropDownButtonAutomationPeer));
			// The base members are added first. ExpandCollapseState is then appended to the same
			// object.
			MetadataBuilder_062.Build(type);
			// This is a read-only enum property. Its getter is cached in this class's own Getters,
			// separate from the ComboBox and Expander builders.
			type.AddProperty("ExpandCollapseState", typeof(global::Microsoft.UI.Xaml.Automation.ExpandCollapseState), Getters.ExpandCollapseState ??= GetExpandCollapseState, null);
			return type;
		}

		/// <summary>
		/// The cast requires a DropDownButtonAutomationPeer. The enum is boxed and precedence is
		/// ignored.
		/// </summary>
		private static object GetExpandCollapseState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.DropDownButtonAutomationPeer)instance).ExpandCollapseState;

		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler ExpandCollapseState;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_085
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ExpanderAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.ExpanderAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// ExpanderAutomationPeer takes the MetadataBuilder_058 base and adds one property.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(8, typeof(global::Microsoft.UI.Xaml.Automation.Peers.ExpanderAutomationPeer));
			MetadataBuilder_058.Build(type);
			// The same property name appears in MetadataBuilder_075 and MetadataBuilder_084, but
			// each registration targets its own type object and getter.
			type.AddProperty("ExpandCollapseState", typeof(global::Microsoft.UI.Xaml.Automation.ExpandCollapseState), Getters.ExpandCollapseState ??= GetExpandCollapseState, null);
			return type;
		}

		/// <summary>
		/// This throws InvalidCastException for any other peer type. The enum is boxed.
		/// </summary>
		private static object GetExpandCollapseState(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence)
			=> ((global::Microsoft.UI.Xaml.Automation.Peers.ExpanderAutomationPeer)instance).ExpandCollapseState;

		private static class Getters
		{
			public static global::Uno.UI.DataBinding.PropertyGetterHandler ExpandCollapseState;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_086
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// FlipViewAutomationPeer reuses the selector chain through MetadataBuilder_076. It
			// gets CanSelectMultiple and IsSelectionRequired, but not the ComboBox extras.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(9, typeof(global::Microsoft.UI.Xaml.Automation.Peers.FlipViewAutomationPeer));
			MetadataBuilder_076.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_087
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewItemAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewItemAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// FlipViewItemAutomationPeer takes only the MetadataBuilder_058 members, unlike
			// FlipViewItemDataAutomationPeer, which follows the item chain.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(7, typeof(global::Microsoft.UI.Xaml.Automation.Peers.FlipViewItemAutomationPeer));
			MetadataBuilder_058.Build(type);
			return type;
		}
	}
}
namespace IxvoTia
{
	internal static partial class MetadataBuilder_088
	{
		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewItemDataAutomationPeer" /> type.
		/// </summary>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		/// <summary>
		/// Creates bindable metadata for the <see cref="Microsoft.UI.Xaml.Automation.Peers.FlipViewItemDataAutomationPeer" /> type.
		/// </summary>
		/// <param name="parent">The parent <c>BindableType</c>, created by a base type.</param>
		/// <returns>An <see cref="Uno.UI.DataBinding.IBindableType" /> ready for registration, including the parent metadata and member data.
		/// </returns>
		/// <remarks>
		/// This code is compiled for runtime use as a strongly-typed alternative
		/// to runtime code generation.
		/// </remarks>
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			// FlipViewItemDataAutomationPeer goes through MetadataBuilder_080, so it has
			// IsSelected, SelectionContainer, Item and ItemsControlAutomationPeer on one object.
			var type = parent ?? new global::Uno.UI.DataBinding.BindableType(10, typeof(global::Microsoft.UI.Xaml.Automation.Peers.FlipViewItemDataAutomationPeer));
			MetadataBuilder_080.Build(type);
			return type;
		}
	}
}
