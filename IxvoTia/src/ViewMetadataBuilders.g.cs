#pragma warning disable 1591
#pragma warning disable 618 // Suppress obsolete warnings in generated code
#pragma warning disable 612 // Suppress obsolete warnings (2) in generated code

namespace IxvoTia
{
	internal static class MetadataBuilder_676
		{
			[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
			[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
			internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

			[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
			[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
			internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
			{
				var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 138, backingType: typeof(global::IxvoTia.ChatTableView));
				global::IxvoTia.MetadataBuilder_016.Build(typeBuilder);
				if(parent is null)
				{
					typeBuilder.AddActivator(CreateInstance);
				}
				typeBuilder.AddProperty("isInsertScrolling", typeof(bool), GetisInsertScrolling);
				typeBuilder.AddProperty("currentAssistantId", typeof(string), GetcurrentAssistantId);
				typeBuilder.AddProperty("contentOffset", typeof(double), GetcontentOffset, SetcontentOffset);
				typeBuilder.AddProperty("contentInset", typeof(global::Acheron.EdgeInsets), GetcontentInset, SetcontentInset);
				typeBuilder.AddProperty("contentHeight", typeof(double), GetcontentHeight);
				typeBuilder.AddProperty("frameHeight", typeof(double), GetframeHeight);
				typeBuilder.AddProperty("isDragging", typeof(bool), GetisDragging);
				typeBuilder.AddProperty("isDecelerating", typeof(bool), GetisDecelerating);
				typeBuilder.AddProperty("visibleCells", typeof(global::System.Collections.Generic.IReadOnlyList<global::IxvoTia.ChatCell>), GetvisibleCells);
				return typeBuilder;
			}

			private static object CreateInstance() => new global::IxvoTia.ChatTableView();
			private static object GetisInsertScrolling(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).isInsertScrolling;
			private static object GetcurrentAssistantId(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).currentAssistantId;
			private static object GetcontentOffset(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).contentOffset;
			private static void SetcontentOffset(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  {
				if(value != null)
				{
					((global::IxvoTia.ChatTableView)instance).contentOffset = (double)value;
				}
			}
			private static object GetcontentInset(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).contentInset;
			private static void SetcontentInset(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  {
				if(value != null)
				{
					((global::IxvoTia.ChatTableView)instance).contentInset = (global::Acheron.EdgeInsets)value;
				}
			}
			private static object GetcontentHeight(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).contentHeight;
			private static object GetframeHeight(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).frameHeight;
			private static object GetisDragging(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).isDragging;
			private static object GetisDecelerating(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).isDecelerating;
			private static object GetvisibleCells(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ChatTableView)instance).visibleCells;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_677
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 122, backingType: typeof(global::IxvoTia.CollaborationTurnView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			typeBuilder.AddProperty("showsSpeaker", typeof(bool), GetshowsSpeaker);
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.CollaborationTurnView();
		private static object GetshowsSpeaker(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.CollaborationTurnView)instance).showsSpeaker;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_678
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 122, backingType: typeof(global::IxvoTia.ContactMentionPickerView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			typeBuilder.AddProperty("contacts", typeof(global::System.Collections.Generic.List<global::IxvoTia.Contact>), Getcontacts, Setcontacts);
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.ContactMentionPickerView();
		private static object Getcontacts(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ContactMentionPickerView)instance).contacts;
		private static void Setcontacts(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ContactMentionPickerView)instance).contacts = (global::System.Collections.Generic.List<global::IxvoTia.Contact>)value;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_679
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 122, backingType: typeof(global::IxvoTia.ImagePageView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			typeBuilder.AddProperty("image", typeof(global::Acheron.Image), Getimage);
			return typeBuilder;
		}

		private static object Getimage(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.ImagePageView)instance).image;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_680
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 121, backingType: typeof(global::IxvoTia.ScrollToBottomButton));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.ScrollToBottomButton();
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_681
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 121, backingType: typeof(global::IxvoTia.MitraCircle));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.MitraCircle();
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_682
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 125, backingType: typeof(global::IxvoTia.DaltaliaView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			typeBuilder.AddProperty("showsNameChevron", typeof(bool), GetshowsNameChevron, SetshowsNameChevron);
			typeBuilder.AddProperty("pickerOnly", typeof(bool), GetpickerOnly, SetpickerOnly);
			typeBuilder.AddProperty("isPresentingActiveCall", typeof(bool), GetisPresentingActiveCall);
			typeBuilder.AddProperty("headerBottomOffset", typeof(double), GetheaderBottomOffset);
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.DaltaliaView();
		private static object GetshowsNameChevron(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DaltaliaView)instance).showsNameChevron;
		private static void SetshowsNameChevron(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  {
			if(value != null)
			{
				((global::IxvoTia.DaltaliaView)instance).showsNameChevron = (bool)value;
			}
		}
		private static object GetpickerOnly(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DaltaliaView)instance).pickerOnly;
		private static void SetpickerOnly(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  {
			if(value != null)
			{
				((global::IxvoTia.DaltaliaView)instance).pickerOnly = (bool)value;
			}
		}
		private static object GetisPresentingActiveCall(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DaltaliaView)instance).isPresentingActiveCall;
		private static object GetheaderBottomOffset(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DaltaliaView)instance).headerBottomOffset;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_683
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 121, backingType: typeof(global::IxvoTia.WelcomeView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.WelcomeView();
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_685
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 122, backingType: typeof(global::IxvoTia.GlassView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			typeBuilder.AddProperty("contentView", typeof(global::Acheron.AEView), GetcontentView);
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.GlassView();
		private static object GetcontentView(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.GlassView)instance).contentView;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_684
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 122, backingType: typeof(global::IxvoTia.AudioControls));
			global::IxvoTia.MetadataBuilder_685.Build(typeBuilder);
			if(parent is null)
			{
				typeBuilder.AddActivator(CreateInstance);
			}
			return typeBuilder;
		}

		private static object CreateInstance() => new global::IxvoTia.AudioControls();
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_686
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 123, backingType: typeof(global::IxvoTia.CombinedAvatarView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			typeBuilder.AddProperty("participants", typeof(global::System.Collections.Generic.IReadOnlyList<global::IxvoTia.ParticipantInfo>), Getparticipants);
			typeBuilder.AddProperty("participantCount", typeof(int), GetparticipantCount);
			return typeBuilder;
		}

		private static object Getparticipants(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.CombinedAvatarView)instance).participants;
		private static object GetparticipantCount(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.CombinedAvatarView)instance).participantCount;
	}
}

namespace IxvoTia
{
	internal static class MetadataBuilder_687
	{
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111")]
		internal static global::Uno.UI.DataBinding.IBindableType Build() => Build(null);

		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static global::Uno.UI.DataBinding.IBindableType Build(global::Uno.UI.DataBinding.BindableType parent)
		{
			var typeBuilder = parent ?? new global::Uno.UI.DataBinding.BindableType(typeMetadataProviderIndex: 123, backingType: typeof(global::IxvoTia.DazzleView));
			global::IxvoTia.MetadataBuilder_001.Build(typeBuilder);
			typeBuilder.AddProperty("text", typeof(string), Gettext, Settext);
			typeBuilder.AddProperty("fittingWidth", typeof(double), GetfittingWidth);
			return typeBuilder;
		}

		private static object Gettext(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DazzleView)instance).text;
		private static void Settext(object instance, object value, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DazzleView)instance).text = (string)value;
		private static object GetfittingWidth(object instance, global::System.Nullable<global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences> precedence)  => ((global::IxvoTia.DazzleView)instance).fittingWidth;
	}
}
