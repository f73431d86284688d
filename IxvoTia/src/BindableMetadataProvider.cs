/*
 * Resolves a type, given as its full name or as a System.Type, to an Uno bindable-type descriptor,
 * and creates each descriptor only when it is first requested. GetBindableTypeByType reduces its
 * argument to Type.FullName and passes it to GetBindableTypeByFullName, which matches the name
 * against a fixed list of string cases. Each listed name owns one slot in the instance array
 * _bindableTypes and one MetadataBuilder type with the same three-digit number. On a miss the slot
 * is filled from that builder's Build(), and every later hit reads the slot back. A name that
 * matches no case returns the static field _null, which nothing writes to, so the result is null.
 * The cache belongs to each provider instance, so separate instances build their own descriptors.
 */
namespace IxvoTia;

/// <summary>
/// Implements the Uno IBindableMetadataProvider contract with two lookups that share one cache.
/// GetBindableTypeByType delegates to the full-name lookup and keeps no table of its own, so once a
/// name's slot is filled both members return the same descriptor object for that name.
/// </summary>
public class BindableMetadataProvider : global::Uno.UI.DataBinding.IBindableMetadataProvider
{
	/// <summary>
	/// Fallback target for the ref local in GetBindableTypeByFullName. The field is private and
	/// static, and nothing in the class writes to it, so it holds null for the life of the process.
	/// The method returns it unchanged whenever the name matches no case. It must stay unwritten,
	/// because any value stored here would be handed out for every unknown name.
	/// </summary>
	private static global::Uno.UI.DataBinding.IBindableType _null;

	/// <summary>
	/// Looks up fullName by exact, case-sensitive ordinal comparison, as a C# string switch does.
	/// For a listed name it returns the descriptor cached in that name's slot. If the slot is
	/// empty, it calls the slot's Build(), stores the result there, and returns it. An unlisted
	/// name, a name with different casing, or null all return null; a null string matches no case
	/// and does not throw. Example: "Microsoft.UI.Xaml.Controls.grid" returns null even though the
	/// Grid entry exists.
	/// </summary>
	public global::Uno.UI.DataBinding.IBindableType GetBindableTypeByFullName(string fullName)
	{
		// A ref local must be bound when it is declared, so it starts aliased to _null. Every case
		// rebinds it with ref to an array element before writing, so the assignment inside a case
		// lands in _bindableTypes and not in the shared static. When no case runs, the final
		// return reads _null and yields null.
		ref var bindableType = ref _null ;
		// Case labels are unique full-name strings, and the compiler rejects a duplicate label, so
		// a second entry for an existing name cannot be added by accident. Because every label is
		// distinct, case order has no effect on which case runs. Each case has the same shape:
		// rebind to slot N, return early if the slot is filled, otherwise call
		// MetadataBuilder_N.Build() and store the result.
		switch (fullName)
		{
			// Slot 0 and MetadataBuilder_000 belong to this name. The slot index and the builder
			// number are equal in every case, so either one can be found from the other. Matching
			// uses the full name only, so "AETitleBar" alone or an assembly-qualified name misses.
			case "Acheron.AETitleBar":
				// The ref keyword on the right is essential. Written as a plain assignment,
				// bindableType = _bindableTypes[0] would copy the slot's value through the current
				// alias into the static _null. Every later unknown-name lookup would then return
				// this descriptor, and the Build result below would also land in _null instead of
				// slot 0.
				bindableType = ref _bindableTypes[0] ;
				// A filled slot means an earlier call already built the descriptor, and returning
				// it keeps one object per name per provider instance. The test is only for null,
				// so if Build() returned null the slot stays empty and the next lookup of the same
				// name calls Build() again.
				if (bindableType is not null)
				{
					// Leaves the switch with the ref still pointing at slot 0, so the shared
					// return at the end reads the cached object.
					break;
				}

				// Assigns through the ref, which stores the new descriptor in _bindableTypes[0]
				// and makes it the value returned below. If Build() throws, no assignment happens,
				// the slot stays null, and a later request retries. Trace: the first call with
				// "Acheron.AETitleBar" finds slot 0 null, runs MetadataBuilder_000.Build() and
				// stores the result; a second call finds slot 0 set and skips Build().
				bindableType = MetadataBuilder_000.Build();
				// Both exits of this case section leave the ref on the same slot, so the early
				// break above and this break produce the same return path.
				break;
			case "Acheron.AEView":
				bindableType = ref _bindableTypes[1] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_001.Build();
				break;
			// Slot 2. Framework types are listed alongside the app's own controls and get their
			// descriptors through the same lazy path. Grid, Panel, FrameworkElement and UIElement
			// in slots 2 to 5 are independent lookups, and filling one slot does not fill the
			// others.
			case "Microsoft.UI.Xaml.Controls.Grid":
				bindableType = ref _bindableTypes[2] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_002.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Panel":
				bindableType = ref _bindableTypes[3] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_003.Build();
				break;
			case "Microsoft.UI.Xaml.FrameworkElement":
				bindableType = ref _bindableTypes[4] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_004.Build();
				break;
			case "Microsoft.UI.Xaml.UIElement":
				bindableType = ref _bindableTypes[5] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_005.Build();
				break;
			// Slot 6. The Acheron entries are not contiguous. They sit at 0, 1, 6, 7, 9 and 13 to
			// 26, mixed in with framework names, so a slot number says nothing about which
			// namespace a name comes from.
			case "Acheron.AEWindow":
				bindableType = ref _bindableTypes[6] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_006.Build();
				break;
			// Slot 7. A second RichTextBlock entry, "Microsoft.UI.Xaml.Controls.RichTextBlock",
			// has its own slot 325 and its own builder. The two share a short name but are
			// separate keys, so each lookup builds and caches its own descriptor.
			case "Acheron.RichTextBlock":
				bindableType = ref _bindableTypes[7] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_007.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ContentPresenter":
				bindableType = ref _bindableTypes[8] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_008.Build();
				break;
			// Slot 9, paired with MetadataBuilder_009. The framework's
			// "Microsoft.UI.Xaml.Documents.InlineUIContainer" is a different key at slot 443, and
			// a request for one name never consults the other entry.
			case "Acheron.InlineUIContainer":
				bindableType = ref _bindableTypes[9] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_009.Build();
				break;
			// Slots 10 to 12 are Documents names listed early, next to the Acheron entries; the
			// rest of that namespace sits at 438 to 449. Caching the Span descriptor does not
			// populate Inline or TextElement.
			case "Microsoft.UI.Xaml.Documents.Span":
				bindableType = ref _bindableTypes[10] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_010.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Inline":
				bindableType = ref _bindableTypes[11] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_011.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.TextElement":
				bindableType = ref _bindableTypes[12] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_012.Build();
				break;
			case "Acheron.AEButton":
				bindableType = ref _bindableTypes[13] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_013.Build();
				break;
			case "Acheron.NavigationBar":
				bindableType = ref _bindableTypes[14] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_014.Build();
				break;
			case "Acheron.AEScrollView":
				bindableType = ref _bindableTypes[15] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_015.Build();
				break;
			case "Acheron.AETableView":
				bindableType = ref _bindableTypes[16] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_016.Build();
				break;
			case "Acheron.AETableViewCell":
				bindableType = ref _bindableTypes[17] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_017.Build();
				break;
			case "Acheron.ColorView":
				bindableType = ref _bindableTypes[18] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_018.Build();
				break;
			case "Acheron.AttributedLabel":
				bindableType = ref _bindableTypes[19] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_019.Build();
				break;
			case "Acheron.GradientView":
				bindableType = ref _bindableTypes[20] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_020.Build();
				break;
			// Slot 21. Only the exact string "Acheron.Label" matches here. Every key carries a
			// namespace, so a type whose FullName is a bare "Label" returns null.
			case "Acheron.Label":
				bindableType = ref _bindableTypes[21] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_021.Build();
				break;
			case "Acheron.PageControl":
				bindableType = ref _bindableTypes[22] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_022.Build();
				break;
			case "Acheron.SearchBar":
				bindableType = ref _bindableTypes[23] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_023.Build();
				break;
			case "Acheron.TextField":
				bindableType = ref _bindableTypes[24] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_024.Build();
				break;
			case "Acheron.TripWire":
				bindableType = ref _bindableTypes[25] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_025.Build();
				break;
			// Slot 26 is the last of the Acheron run that starts at 13. "Acheron.ImageView" and
			// "Microsoft.UI.Xaml.Controls.Image" at slot 238 are unrelated keys.
			case "Acheron.ImageView":
				bindableType = ref _bindableTypes[26] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_026.Build();
				break;
			// Slots 27 and 28 are two canvas views from a graphics library. They follow the same
			// lazy pattern, so nothing is built for them until one of the two lookups receives one
			// of these names.
			case "SkiaSharp.Views.Windows.SKSwapChainPanel":
				bindableType = ref _bindableTypes[27] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_027.Build();
				break;
			case "SkiaSharp.Views.Windows.SKXamlCanvas":
				bindableType = ref _bindableTypes[28] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_028.Build();
				break;
			// Slot 29. "Microsoft.UI.Xaml.Controls.Canvas" is the only key for that class. Other
			// names ending in Canvas, such as SKXamlCanvas at 28, are matched separately by their
			// full strings.
			case "Microsoft.UI.Xaml.Controls.Canvas":
				bindableType = ref _bindableTypes[29] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_029.Build();
				break;
			// Slot 30. Value types are keyed the same way as classes:
			// GetBindableTypeByType(typeof(Windows.Foundation.Point)) passes the FullName
			// "Windows.Foundation.Point" and lands here. A nullable Point has a generic FullName
			// beginning "System.Nullable`1[[" and matches no case.
			case "Windows.Foundation.Point":
				bindableType = ref _bindableTypes[30] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_030.Build();
				break;
			// Slot 31. This entry serves only the literal name "System.ValueType". Lookups for
			// other structs do not fall back to it, because the switch compares names and never
			// walks a type's base chain.
			case "System.ValueType":
				bindableType = ref _bindableTypes[31] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_031.Build();
				break;
			case "Windows.Foundation.Rect":
				bindableType = ref _bindableTypes[32] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_032.Build();
				break;
			case "Windows.Foundation.Size":
				bindableType = ref _bindableTypes[33] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_033.Build();
				break;
			// Slots 34 to 54 are XAML infrastructure names: triggers, templates, setters and
			// visual states. Several sit next to their base type, such as AdaptiveTrigger at 34
			// and StateTriggerBase at 35, but each has its own case, and this case fills only slot
			// 34.
			case "Microsoft.UI.Xaml.AdaptiveTrigger":
				bindableType = ref _bindableTypes[34] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_034.Build();
				break;
			case "Microsoft.UI.Xaml.StateTriggerBase":
				bindableType = ref _bindableTypes[35] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_035.Build();
				break;
			// DataTemplate (36), FrameworkTemplate (37), ControlTemplate (211) and
			// ItemsPanelTemplate (246) are four separate keys placed far apart. Looking up one of
			// them never fills another's slot.
			case "Microsoft.UI.Xaml.DataTemplate":
				bindableType = ref _bindableTypes[36] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_036.Build();
				break;
			case "Microsoft.UI.Xaml.FrameworkTemplate":
				bindableType = ref _bindableTypes[37] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_037.Build();
				break;
			case "Microsoft.UI.Xaml.DependencyObjectCollection":
				bindableType = ref _bindableTypes[38] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_038.Build();
				break;
			case "Microsoft.UI.Xaml.DependencyObjectCollectionBase":
				bindableType = ref _bindableTypes[39] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_039.Build();
				break;
			case "Microsoft.UI.Xaml.EventTrigger":
				bindableType = ref _bindableTypes[40] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_040.Build();
				break;
			case "Microsoft.UI.Xaml.TriggerBase":
				bindableType = ref _bindableTypes[41] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_041.Build();
				break;
			case "Microsoft.UI.Xaml.PropertyPath":
				bindableType = ref _bindableTypes[42] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_042.Build();
				break;
			case "Microsoft.UI.Xaml.Setter":
				bindableType = ref _bindableTypes[43] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_043.Build();
				break;
			case "Microsoft.UI.Xaml.SetterBase":
				bindableType = ref _bindableTypes[44] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_044.Build();
				break;
			case "Microsoft.UI.Xaml.SetterBaseCollection":
				bindableType = ref _bindableTypes[45] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_045.Build();
				break;
			case "Microsoft.UI.Xaml.StateTrigger":
				bindableType = ref _bindableTypes[46] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_046.Build();
				break;
			case "Microsoft.UI.Xaml.Style":
				bindableType = ref _bindableTypes[47] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_047.Build();
				break;
			case "Microsoft.UI.Xaml.TriggerAction":
				bindableType = ref _bindableTypes[48] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_048.Build();
				break;
			case "Microsoft.UI.Xaml.VisualState":
				bindableType = ref _bindableTypes[49] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_049.Build();
				break;
			case "Microsoft.UI.Xaml.VisualStateGroup":
				bindableType = ref _bindableTypes[50] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_050.Build();
				break;
			case "Microsoft.UI.Xaml.VisualStateManager":
				bindableType = ref _bindableTypes[51] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_051.Build();
				break;
			case "Microsoft.UI.Xaml.VisualTransition":
				bindableType = ref _bindableTypes[52] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_052.Build();
				break;
			case "Microsoft.UI.Xaml.AttachedDependencyObject":
				bindableType = ref _bindableTypes[53] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_053.Build();
				break;
			case "Microsoft.UI.Xaml.ElementStub":
				bindableType = ref _bindableTypes[54] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_054.Build();
				break;
			// Slots 55 and 56 are the two names directly under the Automation namespace. The peer
			// names that follow take slots 57 to 167.
			case "Microsoft.UI.Xaml.Automation.AutomationAnnotation":
				bindableType = ref _bindableTypes[55] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_055.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.AutomationProperties":
				bindableType = ref _bindableTypes[56] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_056.Build();
				break;
			// Slot 57 opens the run of automation peer names, which ends at slot 167 with
			// PagerControlAutomationPeer. They use the same lazy form, so none costs anything
			// until its exact name is looked up.
			case "Microsoft.UI.Xaml.Automation.Peers.AnimatedVisualPlayerAutomationPeer":
				bindableType = ref _bindableTypes[57] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_057.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.FrameworkElementAutomationPeer":
				bindableType = ref _bindableTypes[58] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_058.Build();
				break;
			// Slot 59 holds the base peer name. A lookup for a derived peer such as
			// ButtonAutomationPeer does not fall back here; that name has its own slot, 62, even
			// though it is listed after its base.
			case "Microsoft.UI.Xaml.Automation.Peers.AutomationPeer":
				bindableType = ref _bindableTypes[59] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_059.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.AppBarAutomationPeer":
				bindableType = ref _bindableTypes[60] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_060.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.AppBarButtonAutomationPeer":
				bindableType = ref _bindableTypes[61] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_061.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ButtonAutomationPeer":
				bindableType = ref _bindableTypes[62] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_062.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ButtonBaseAutomationPeer":
				bindableType = ref _bindableTypes[63] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_063.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.AppBarToggleButtonAutomationPeer":
				bindableType = ref _bindableTypes[64] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_064.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ToggleButtonAutomationPeer":
				bindableType = ref _bindableTypes[65] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_065.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.AutomationPeerAnnotation":
				bindableType = ref _bindableTypes[66] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_066.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.AutoSuggestBoxAutomationPeer":
				bindableType = ref _bindableTypes[67] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_067.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.BreadcrumbBarItemAutomationPeer":
				bindableType = ref _bindableTypes[68] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_068.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.CalendarDatePickerAutomationPeer":
				bindableType = ref _bindableTypes[69] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_069.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.CheckBoxAutomationPeer":
				bindableType = ref _bindableTypes[70] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_070.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ColorPickerSliderAutomationPeer":
				bindableType = ref _bindableTypes[71] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_071.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SliderAutomationPeer":
				bindableType = ref _bindableTypes[72] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_072.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RangeBaseAutomationPeer":
				bindableType = ref _bindableTypes[73] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_073.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ColorSpectrumAutomationPeer":
				bindableType = ref _bindableTypes[74] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_074.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ComboBoxAutomationPeer":
				bindableType = ref _bindableTypes[75] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_075.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SelectorAutomationPeer":
				bindableType = ref _bindableTypes[76] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_076.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ItemsControlAutomationPeer":
				bindableType = ref _bindableTypes[77] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_077.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemAutomationPeer":
				bindableType = ref _bindableTypes[78] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_078.Build();
				break;
			// ComboBoxItemAutomationPeer (78) and ComboBoxItemDataAutomationPeer (79) differ by
			// one word but are separate keys, each with its own slot and builder.
			case "Microsoft.UI.Xaml.Automation.Peers.ComboBoxItemDataAutomationPeer":
				bindableType = ref _bindableTypes[79] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_079.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SelectorItemAutomationPeer":
				bindableType = ref _bindableTypes[80] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_080.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ItemAutomationPeer":
				bindableType = ref _bindableTypes[81] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_081.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.DatePickerAutomationPeer":
				bindableType = ref _bindableTypes[82] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_082.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.DatePickerFlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[83] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_083.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.DropDownButtonAutomationPeer":
				bindableType = ref _bindableTypes[84] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_084.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ExpanderAutomationPeer":
				bindableType = ref _bindableTypes[85] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_085.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.FlipViewAutomationPeer":
				bindableType = ref _bindableTypes[86] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_086.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.FlipViewItemAutomationPeer":
				bindableType = ref _bindableTypes[87] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_087.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.FlipViewItemDataAutomationPeer":
				bindableType = ref _bindableTypes[88] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_088.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.FlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[89] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_089.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.GridViewAutomationPeer":
				bindableType = ref _bindableTypes[90] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_090.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewBaseAutomationPeer":
				bindableType = ref _bindableTypes[91] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_091.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.GridViewHeaderItemAutomationPeer":
				bindableType = ref _bindableTypes[92] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_092.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewBaseHeaderItemAutomationPeer":
				bindableType = ref _bindableTypes[93] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_093.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.GridViewItemAutomationPeer":
				bindableType = ref _bindableTypes[94] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_094.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.GridViewItemDataAutomationPeer":
				bindableType = ref _bindableTypes[95] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_095.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.GroupItemAutomationPeer":
				bindableType = ref _bindableTypes[96] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_096.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.HubAutomationPeer":
				bindableType = ref _bindableTypes[97] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_097.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.HubSectionAutomationPeer":
				bindableType = ref _bindableTypes[98] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_098.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.HyperlinkButtonAutomationPeer":
				bindableType = ref _bindableTypes[99] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_099.Build();
				break;
			// Slot 100 is the first three-digit slot. Builder names are zero-padded to three
			// digits, so slot 30 pairs with MetadataBuilder_030 and slot 100 pairs with
			// MetadataBuilder_100.
			case "Microsoft.UI.Xaml.Automation.Peers.ImageAutomationPeer":
				bindableType = ref _bindableTypes[100] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_100.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.InfoBarAutomationPeer":
				bindableType = ref _bindableTypes[101] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_101.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ItemContainerAutomationPeer":
				bindableType = ref _bindableTypes[102] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_102.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ItemsViewAutomationPeer":
				bindableType = ref _bindableTypes[103] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_103.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListBoxAutomationPeer":
				bindableType = ref _bindableTypes[104] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_104.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListBoxItemAutomationPeer":
				bindableType = ref _bindableTypes[105] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_105.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListBoxItemDataAutomationPeer":
				bindableType = ref _bindableTypes[106] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_106.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListPickerFlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[107] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_107.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewAutomationPeer":
				bindableType = ref _bindableTypes[108] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_108.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewHeaderItemAutomationPeer":
				bindableType = ref _bindableTypes[109] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_109.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewItemAutomationPeer":
				bindableType = ref _bindableTypes[110] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_110.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ListViewItemDataAutomationPeer":
				bindableType = ref _bindableTypes[111] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_111.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.LoopingSelectorAutomationPeer":
				bindableType = ref _bindableTypes[112] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_112.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.LoopingSelectorItemAutomationPeer":
				bindableType = ref _bindableTypes[113] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_113.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.LoopingSelectorItemDataAutomationPeer":
				bindableType = ref _bindableTypes[114] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_114.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MediaPlayerElementAutomationPeer":
				bindableType = ref _bindableTypes[115] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_115.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MediaTransportControlsAutomationPeer":
				bindableType = ref _bindableTypes[116] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_116.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MenuBarAutomationPeer":
				bindableType = ref _bindableTypes[117] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_117.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MenuBarItemAutomationPeer":
				bindableType = ref _bindableTypes[118] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_118.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MenuFlyoutItemAutomationPeer":
				bindableType = ref _bindableTypes[119] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_119.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.MenuFlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[120] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_120.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.NavigationViewAutomationPeer":
				bindableType = ref _bindableTypes[121] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_121.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.NavigationViewItemAutomationPeer":
				bindableType = ref _bindableTypes[122] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_122.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.NumberBoxAutomationPeer":
				bindableType = ref _bindableTypes[123] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_123.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PasswordBoxAutomationPeer":
				bindableType = ref _bindableTypes[124] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_124.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PersonPictureAutomationPeer":
				bindableType = ref _bindableTypes[125] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_125.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PickerFlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[126] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_126.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PipsPagerAutomationPeer":
				bindableType = ref _bindableTypes[127] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_127.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PivotAutomationPeer":
				bindableType = ref _bindableTypes[128] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_128.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PivotItemAutomationPeer":
				bindableType = ref _bindableTypes[129] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_129.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PivotItemDataAutomationPeer":
				bindableType = ref _bindableTypes[130] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_130.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ProgressBarAutomationPeer":
				bindableType = ref _bindableTypes[131] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_131.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ProgressRingAutomationPeer":
				bindableType = ref _bindableTypes[132] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_132.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RadioButtonAutomationPeer":
				bindableType = ref _bindableTypes[133] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_133.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RadioButtonsAutomationPeer":
				bindableType = ref _bindableTypes[134] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_134.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RatingControlAutomationPeer":
				bindableType = ref _bindableTypes[135] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_135.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RepeatButtonAutomationPeer":
				bindableType = ref _bindableTypes[136] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_136.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RepeaterAutomationPeer":
				bindableType = ref _bindableTypes[137] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_137.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RichEditBoxAutomationPeer":
				bindableType = ref _bindableTypes[138] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_138.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RichTextBlockAutomationPeer":
				bindableType = ref _bindableTypes[139] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_139.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.RichTextBlockOverflowAutomationPeer":
				bindableType = ref _bindableTypes[140] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_140.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ScrollBarAutomationPeer":
				bindableType = ref _bindableTypes[141] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_141.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ScrollPresenterAutomationPeer":
				bindableType = ref _bindableTypes[142] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_142.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ScrollViewerAutomationPeer":
				bindableType = ref _bindableTypes[143] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_143.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SelectorBarItemAutomationPeer":
				bindableType = ref _bindableTypes[144] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_144.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SemanticZoomAutomationPeer":
				bindableType = ref _bindableTypes[145] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_145.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SplitButtonAutomationPeer":
				bindableType = ref _bindableTypes[146] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_146.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.SplitMenuFlyoutItemAutomationPeer":
				bindableType = ref _bindableTypes[147] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_147.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TabViewAutomationPeer":
				bindableType = ref _bindableTypes[148] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_148.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TabViewItemAutomationPeer":
				bindableType = ref _bindableTypes[149] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_149.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TeachingTipAutomationPeer":
				bindableType = ref _bindableTypes[150] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_150.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TextBlockAutomationPeer":
				bindableType = ref _bindableTypes[151] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_151.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TextBoxAutomationPeer":
				bindableType = ref _bindableTypes[152] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_152.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ThumbAutomationPeer":
				bindableType = ref _bindableTypes[153] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_153.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TimePickerAutomationPeer":
				bindableType = ref _bindableTypes[154] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_154.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TimePickerFlyoutPresenterAutomationPeer":
				bindableType = ref _bindableTypes[155] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_155.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ToggleMenuFlyoutItemAutomationPeer":
				bindableType = ref _bindableTypes[156] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_156.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ToggleSplitButtonAutomationPeer":
				bindableType = ref _bindableTypes[157] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_157.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ToggleSwitchAutomationPeer":
				bindableType = ref _bindableTypes[158] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_158.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TreeViewItemAutomationPeer":
				bindableType = ref _bindableTypes[159] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_159.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TreeViewItemDataAutomationPeer":
				bindableType = ref _bindableTypes[160] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_160.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.TreeViewListAutomationPeer":
				bindableType = ref _bindableTypes[161] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_161.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.WebView2AutomationPeer":
				bindableType = ref _bindableTypes[162] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_162.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ImplicitTextBlockAutomationPeer":
				bindableType = ref _bindableTypes[163] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_163.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.NamedContainerAutomationPeer":
				bindableType = ref _bindableTypes[164] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_164.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.PopupAutomationPeer":
				bindableType = ref _bindableTypes[165] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_165.Build();
				break;
			case "Microsoft.UI.Xaml.Automation.Peers.ToolTipAutomationPeer":
				bindableType = ref _bindableTypes[166] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_166.Build();
				break;
			// Slot 167 closes the peer run. A peer name that is not in this list falls through to
			// the end and returns null rather than throwing.
			case "Microsoft.UI.Xaml.Automation.Peers.PagerControlAutomationPeer":
				bindableType = ref _bindableTypes[167] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_167.Build();
				break;
			// Slot 168 is keyed by an interface name. GetBindableTypeByType resolves it the same
			// way as a class, because a non-generic interface has an ordinary namespace-qualified
			// FullName.
			case "Microsoft.UI.Xaml.Automation.Provider.IRawElementProviderSimple":
				bindableType = ref _bindableTypes[168] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_168.Build();
				break;
			// Slots 169 to 433 are the Controls and Controls.Primitives names. A few Primitives
			// names sit inside the Controls run, such as ButtonBase at 180, ToggleButton at 184
			// and Selector at 203; the rest are grouped at 393 to 433.
			case "Microsoft.UI.Xaml.Controls.AnimatedIcon":
				bindableType = ref _bindableTypes[169] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_169.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.IconElement":
				bindableType = ref _bindableTypes[170] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_170.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AnimatedIconSource":
				bindableType = ref _bindableTypes[171] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_171.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.IconSource":
				bindableType = ref _bindableTypes[172] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_172.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AnimatedVisualPlayer":
				bindableType = ref _bindableTypes[173] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_173.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AnnotatedScrollBar":
				bindableType = ref _bindableTypes[174] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_174.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Control":
				bindableType = ref _bindableTypes[175] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_175.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AppBar":
				bindableType = ref _bindableTypes[176] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_176.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ContentControl":
				bindableType = ref _bindableTypes[177] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_177.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AppBarButton":
				bindableType = ref _bindableTypes[178] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_178.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Button":
				bindableType = ref _bindableTypes[179] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_179.Build();
				break;
			// Slot 180. The Primitives segment is part of the key, so
			// "Microsoft.UI.Xaml.Controls.ButtonBase" without ".Primitives" matches nothing and
			// returns null.
			case "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase":
				bindableType = ref _bindableTypes[180] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_180.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AppBarElementContainer":
				bindableType = ref _bindableTypes[181] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_181.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AppBarSeparator":
				bindableType = ref _bindableTypes[182] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_182.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AppBarToggleButton":
				bindableType = ref _bindableTypes[183] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_183.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ToggleButton":
				bindableType = ref _bindableTypes[184] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_184.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AutoSuggestBox":
				bindableType = ref _bindableTypes[185] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_185.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsControl":
				bindableType = ref _bindableTypes[186] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_186.Build();
				break;
			// Slots 187 to 189 are event-argument names. They go through the same lazy build, so a
			// descriptor exists for them only after one of these exact names has been requested
			// from this provider instance.
			case "Microsoft.UI.Xaml.Controls.AutoSuggestBoxQuerySubmittedEventArgs":
				bindableType = ref _bindableTypes[187] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_187.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AutoSuggestBoxSuggestionChosenEventArgs":
				bindableType = ref _bindableTypes[188] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_188.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.AutoSuggestBoxTextChangedEventArgs":
				bindableType = ref _bindableTypes[189] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_189.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.BitmapIcon":
				bindableType = ref _bindableTypes[190] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_190.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.BitmapIconSource":
				bindableType = ref _bindableTypes[191] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_191.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Border":
				bindableType = ref _bindableTypes[192] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_192.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.BreadcrumbBar":
				bindableType = ref _bindableTypes[193] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_193.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.BreadcrumbBarItem":
				bindableType = ref _bindableTypes[194] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_194.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CalendarDatePicker":
				bindableType = ref _bindableTypes[195] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_195.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CalendarView":
				bindableType = ref _bindableTypes[196] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_196.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CalendarViewDayItem":
				bindableType = ref _bindableTypes[197] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_197.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CalendarViewBaseItem":
				bindableType = ref _bindableTypes[198] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_198.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CheckBox":
				bindableType = ref _bindableTypes[199] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_199.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ColorPicker":
				bindableType = ref _bindableTypes[200] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_200.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ColumnDefinition":
				bindableType = ref _bindableTypes[201] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_201.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ComboBox":
				bindableType = ref _bindableTypes[202] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_202.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.Selector":
				bindableType = ref _bindableTypes[203] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_203.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ComboBoxItem":
				bindableType = ref _bindableTypes[204] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_204.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.SelectorItem":
				bindableType = ref _bindableTypes[205] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_205.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CommandBar":
				bindableType = ref _bindableTypes[206] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_206.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CommandBarFlyout":
				bindableType = ref _bindableTypes[207] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_207.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase":
				bindableType = ref _bindableTypes[208] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_208.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.CommandBarOverflowPresenter":
				bindableType = ref _bindableTypes[209] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_209.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ContentDialog":
				bindableType = ref _bindableTypes[210] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_210.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ControlTemplate":
				bindableType = ref _bindableTypes[211] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_211.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePickedEventArgs":
				bindableType = ref _bindableTypes[212] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_212.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePicker":
				bindableType = ref _bindableTypes[213] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_213.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePickerFlyout":
				bindableType = ref _bindableTypes[214] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_214.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.PickerFlyoutBase":
				bindableType = ref _bindableTypes[215] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_215.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePickerFlyoutItem":
				bindableType = ref _bindableTypes[216] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_216.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePickerFlyoutPresenter":
				bindableType = ref _bindableTypes[217] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_217.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DropDownButton":
				bindableType = ref _bindableTypes[218] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_218.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Expander":
				bindableType = ref _bindableTypes[219] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_219.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings":
				bindableType = ref _bindableTypes[220] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_220.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FlipView":
				bindableType = ref _bindableTypes[221] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_221.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FlipViewItem":
				bindableType = ref _bindableTypes[222] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_222.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Flyout":
				bindableType = ref _bindableTypes[223] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_223.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FlyoutPresenter":
				bindableType = ref _bindableTypes[224] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_224.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FontIcon":
				bindableType = ref _bindableTypes[225] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_225.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FontIconSource":
				bindableType = ref _bindableTypes[226] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_226.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Frame":
				bindableType = ref _bindableTypes[227] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_227.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.GridView":
				bindableType = ref _bindableTypes[228] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_228.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListViewBase":
				bindableType = ref _bindableTypes[229] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_229.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.GridViewHeaderItem":
				bindableType = ref _bindableTypes[230] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_230.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListViewBaseHeaderItem":
				bindableType = ref _bindableTypes[231] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_231.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.GridViewItem":
				bindableType = ref _bindableTypes[232] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_232.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.GroupItem":
				bindableType = ref _bindableTypes[233] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_233.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Hub":
				bindableType = ref _bindableTypes[234] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_234.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.HubSection":
				bindableType = ref _bindableTypes[235] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_235.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.HyperlinkButton":
				bindableType = ref _bindableTypes[236] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_236.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.IconSourceElement":
				bindableType = ref _bindableTypes[237] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_237.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Image":
				bindableType = ref _bindableTypes[238] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_238.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ImageIcon":
				bindableType = ref _bindableTypes[239] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_239.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ImageIconSource":
				bindableType = ref _bindableTypes[240] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_240.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.InfoBadge":
				bindableType = ref _bindableTypes[241] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_241.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings":
				bindableType = ref _bindableTypes[242] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_242.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.InfoBar":
				bindableType = ref _bindableTypes[243] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_243.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings":
				bindableType = ref _bindableTypes[244] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_244.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemContainer":
				bindableType = ref _bindableTypes[245] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_245.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsPanelTemplate":
				bindableType = ref _bindableTypes[246] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_246.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsPickedEventArgs":
				bindableType = ref _bindableTypes[247] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_247.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsPresenter":
				bindableType = ref _bindableTypes[248] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_248.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsRepeater":
				bindableType = ref _bindableTypes[249] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_249.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsRepeaterScrollHost":
				bindableType = ref _bindableTypes[250] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_250.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsStackPanel":
				bindableType = ref _bindableTypes[251] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_251.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsView":
				bindableType = ref _bindableTypes[252] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_252.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ItemsWrapGrid":
				bindableType = ref _bindableTypes[253] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_253.Build();
				break;
			// Layout (254) and LayoutContext (255) differ only by a suffix. The switch compares
			// whole strings, so a shorter entry is never selected by a longer name that starts
			// with it, and the reverse does not happen either.
			case "Microsoft.UI.Xaml.Controls.Layout":
				bindableType = ref _bindableTypes[254] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_254.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.LayoutContext":
				bindableType = ref _bindableTypes[255] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_255.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.LinedFlowLayout":
				bindableType = ref _bindableTypes[256] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_256.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.VirtualizingLayout":
				bindableType = ref _bindableTypes[257] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_257.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListBox":
				bindableType = ref _bindableTypes[258] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_258.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListBoxItem":
				bindableType = ref _bindableTypes[259] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_259.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListPickerFlyout":
				bindableType = ref _bindableTypes[260] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_260.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListPickerFlyoutPresenter":
				bindableType = ref _bindableTypes[261] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_261.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListView":
				bindableType = ref _bindableTypes[262] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_262.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListViewHeaderItem":
				bindableType = ref _bindableTypes[263] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_263.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ListViewItem":
				bindableType = ref _bindableTypes[264] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_264.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MapControl":
				bindableType = ref _bindableTypes[265] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_265.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MapElement":
				bindableType = ref _bindableTypes[266] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_266.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MapElementsLayer":
				bindableType = ref _bindableTypes[267] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_267.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MapLayer":
				bindableType = ref _bindableTypes[268] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_268.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MapIcon":
				bindableType = ref _bindableTypes[269] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_269.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MediaPlayerElement":
				bindableType = ref _bindableTypes[270] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_270.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MediaPlayerPresenter":
				bindableType = ref _bindableTypes[271] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_271.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MediaTransportControls":
				bindableType = ref _bindableTypes[272] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_272.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuBar":
				bindableType = ref _bindableTypes[273] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_273.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuBarItem":
				bindableType = ref _bindableTypes[274] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_274.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuBarItemFlyout":
				bindableType = ref _bindableTypes[275] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_275.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyout":
				bindableType = ref _bindableTypes[276] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_276.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyoutItem":
				bindableType = ref _bindableTypes[277] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_277.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase":
				bindableType = ref _bindableTypes[278] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_278.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyoutPresenter":
				bindableType = ref _bindableTypes[279] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_279.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator":
				bindableType = ref _bindableTypes[280] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_280.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem":
				bindableType = ref _bindableTypes[281] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_281.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationView":
				bindableType = ref _bindableTypes[282] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_282.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationViewItem":
				bindableType = ref _bindableTypes[283] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_283.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationViewItemBase":
				bindableType = ref _bindableTypes[284] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_284.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationViewItemHeader":
				bindableType = ref _bindableTypes[285] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_285.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator":
				bindableType = ref _bindableTypes[286] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_286.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings":
				bindableType = ref _bindableTypes[287] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_287.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NonVirtualizingLayout":
				bindableType = ref _bindableTypes[288] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_288.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NonVirtualizingLayoutContext":
				bindableType = ref _bindableTypes[289] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_289.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NumberBox":
				bindableType = ref _bindableTypes[290] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_290.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Page":
				bindableType = ref _bindableTypes[291] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_291.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.UserControl":
				bindableType = ref _bindableTypes[292] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_292.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ParallaxView":
				bindableType = ref _bindableTypes[293] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_293.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PasswordBox":
				bindableType = ref _bindableTypes[294] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_294.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TextBox":
				bindableType = ref _bindableTypes[295] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_295.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PathIcon":
				bindableType = ref _bindableTypes[296] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_296.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PathIconSource":
				bindableType = ref _bindableTypes[297] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_297.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PersonPicture":
				bindableType = ref _bindableTypes[298] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_298.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PersonPictureTemplateSettings":
				bindableType = ref _bindableTypes[299] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_299.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PickerConfirmedEventArgs":
				bindableType = ref _bindableTypes[300] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_300.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PickerFlyoutPresenter":
				bindableType = ref _bindableTypes[301] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_301.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PipsPager":
				bindableType = ref _bindableTypes[302] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_302.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PipsPagerTemplateSettings":
				bindableType = ref _bindableTypes[303] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_303.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Pivot":
				bindableType = ref _bindableTypes[304] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_304.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PivotItem":
				bindableType = ref _bindableTypes[305] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_305.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ProgressBar":
				bindableType = ref _bindableTypes[306] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_306.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.RangeBase":
				bindableType = ref _bindableTypes[307] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_307.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings":
				bindableType = ref _bindableTypes[308] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_308.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ProgressRing":
				bindableType = ref _bindableTypes[309] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_309.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings":
				bindableType = ref _bindableTypes[310] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_310.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RadioButton":
				bindableType = ref _bindableTypes[311] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_311.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RadioButtons":
				bindableType = ref _bindableTypes[312] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_312.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem":
				bindableType = ref _bindableTypes[313] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_313.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem":
				bindableType = ref _bindableTypes[314] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_314.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RatingControl":
				bindableType = ref _bindableTypes[315] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_315.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RatingItemFontInfo":
				bindableType = ref _bindableTypes[316] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_316.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RatingItemInfo":
				bindableType = ref _bindableTypes[317] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_317.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RatingItemImageInfo":
				bindableType = ref _bindableTypes[318] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_318.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RefreshContainer":
				bindableType = ref _bindableTypes[319] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_319.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RefreshVisualizer":
				bindableType = ref _bindableTypes[320] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_320.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RelativePanel":
				bindableType = ref _bindableTypes[321] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_321.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RevealListViewItemPresenter":
				bindableType = ref _bindableTypes[322] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_322.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ListViewItemPresenter":
				bindableType = ref _bindableTypes[323] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_323.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RichEditBox":
				bindableType = ref _bindableTypes[324] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_324.Build();
				break;
			// Slot 325, separate from "Acheron.RichTextBlock" at slot 7. Once both names have been
			// looked up, the array holds two unrelated descriptors, one per key.
			case "Microsoft.UI.Xaml.Controls.RichTextBlock":
				bindableType = ref _bindableTypes[325] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_325.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RichTextBlockOverflow":
				bindableType = ref _bindableTypes[326] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_326.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.RowDefinition":
				bindableType = ref _bindableTypes[327] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_327.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ScrollContentPresenter":
				bindableType = ref _bindableTypes[328] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_328.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ScrollView":
				bindableType = ref _bindableTypes[329] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_329.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ScrollViewer":
				bindableType = ref _bindableTypes[330] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_330.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SelectorBar":
				bindableType = ref _bindableTypes[331] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_331.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SelectorBarItem":
				bindableType = ref _bindableTypes[332] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_332.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SemanticZoom":
				bindableType = ref _bindableTypes[333] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_333.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Slider":
				bindableType = ref _bindableTypes[334] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_334.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SplitButton":
				bindableType = ref _bindableTypes[335] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_335.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SplitMenuFlyoutItem":
				bindableType = ref _bindableTypes[336] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_336.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SplitView":
				bindableType = ref _bindableTypes[337] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_337.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.StackLayout":
				bindableType = ref _bindableTypes[338] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_338.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.StackPanel":
				bindableType = ref _bindableTypes[339] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_339.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SwapChainBackgroundPanel":
				bindableType = ref _bindableTypes[340] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_340.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SwapChainPanel":
				bindableType = ref _bindableTypes[341] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_341.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SwipeControl":
				bindableType = ref _bindableTypes[342] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_342.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SwipeItem":
				bindableType = ref _bindableTypes[343] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_343.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SwipeItems":
				bindableType = ref _bindableTypes[344] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_344.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SymbolIcon":
				bindableType = ref _bindableTypes[345] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_345.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SymbolIconSource":
				bindableType = ref _bindableTypes[346] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_346.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.SystemBackdropElement":
				bindableType = ref _bindableTypes[347] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_347.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TabView":
				bindableType = ref _bindableTypes[348] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_348.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TabViewItem":
				bindableType = ref _bindableTypes[349] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_349.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings":
				bindableType = ref _bindableTypes[350] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_350.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TeachingTip":
				bindableType = ref _bindableTypes[351] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_351.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TeachingTipTemplateSettings":
				bindableType = ref _bindableTypes[352] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_352.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TextBlock":
				bindableType = ref _bindableTypes[353] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_353.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TextCommandBarFlyout":
				bindableType = ref _bindableTypes[354] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_354.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TimePickedEventArgs":
				bindableType = ref _bindableTypes[355] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_355.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TimePicker":
				bindableType = ref _bindableTypes[356] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_356.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TimePickerFlyout":
				bindableType = ref _bindableTypes[357] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_357.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TimePickerFlyoutPresenter":
				bindableType = ref _bindableTypes[358] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_358.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TitleBar":
				bindableType = ref _bindableTypes[359] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_359.Build();
				break;
			// Slot 360. This peer name is keyed under the Controls namespace, not under
			// Automation.Peers like slots 57 to 167. Only this exact string reaches it;
			// "Microsoft.UI.Xaml.Automation.Peers.TitleBarAutomationPeer" returns null.
			case "Microsoft.UI.Xaml.Controls.TitleBarAutomationPeer":
				bindableType = ref _bindableTypes[360] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_360.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TitleBarTemplateSettings":
				bindableType = ref _bindableTypes[361] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_361.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ToggleSplitButton":
				bindableType = ref _bindableTypes[362] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_362.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ToggleSwitch":
				bindableType = ref _bindableTypes[363] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_363.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ToolTip":
				bindableType = ref _bindableTypes[364] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_364.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TreeView":
				bindableType = ref _bindableTypes[365] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_365.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TreeViewItem":
				bindableType = ref _bindableTypes[366] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_366.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TreeViewItemTemplateSettings":
				bindableType = ref _bindableTypes[367] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_367.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TreeViewList":
				bindableType = ref _bindableTypes[368] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_368.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TreeViewNode":
				bindableType = ref _bindableTypes[369] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_369.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TwoPaneView":
				bindableType = ref _bindableTypes[370] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_370.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.UniformGridLayout":
				bindableType = ref _bindableTypes[371] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_371.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.VariableSizedWrapGrid":
				bindableType = ref _bindableTypes[372] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_372.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Viewbox":
				bindableType = ref _bindableTypes[373] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_373.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.VirtualizingLayoutContext":
				bindableType = ref _bindableTypes[374] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_374.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.VirtualizingPanel":
				bindableType = ref _bindableTypes[375] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_375.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.VirtualizingStackPanel":
				bindableType = ref _bindableTypes[376] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_376.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.OrientedVirtualizingPanel":
				bindableType = ref _bindableTypes[377] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_377.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.WebView2":
				bindableType = ref _bindableTypes[378] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_378.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.WrapGrid":
				bindableType = ref _bindableTypes[379] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_379.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.ImplicitTextBlock":
				bindableType = ref _bindableTypes[380] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_380.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.DatePickerSelector":
				bindableType = ref _bindableTypes[381] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_381.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.LayoutPanel":
				bindableType = ref _bindableTypes[382] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_382.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PagerControl":
				bindableType = ref _bindableTypes[383] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_383.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.PagerControlTemplateSettings":
				bindableType = ref _bindableTypes[384] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_384.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NativePivotPresenter":
				bindableType = ref _bindableTypes[385] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_385.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.NativePopupBase":
				bindableType = ref _bindableTypes[386] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_386.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.Popup":
				bindableType = ref _bindableTypes[387] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_387.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.FlowLayout":
				bindableType = ref _bindableTypes[388] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_388.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.TimePickerSelector":
				bindableType = ref _bindableTypes[389] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_389.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.WebView":
				bindableType = ref _bindableTypes[390] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_390.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.WrapPanel":
				bindableType = ref _bindableTypes[391] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_391.Build();
				break;
			// Slot 392 is the only name under Controls.Maps. MapControl and the map element names
			// at 265 to 269 are keyed directly under Controls, so the namespace segment decides
			// which range a map name falls in.
			case "Microsoft.UI.Xaml.Controls.Maps.MapInputEventArgs":
				bindableType = ref _bindableTypes[392] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_392.Build();
				break;
			// Slot 393 begins the grouped Primitives names, which run to ToolTipTemplateSettings
			// at slot 433.
			case "Microsoft.UI.Xaml.Controls.Primitives.AppBarButtonTemplateSettings":
				bindableType = ref _bindableTypes[393] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_393.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.AppBarTemplateSettings":
				bindableType = ref _bindableTypes[394] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_394.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.AppBarToggleButtonTemplateSettings":
				bindableType = ref _bindableTypes[395] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_395.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CalendarPanel":
				bindableType = ref _bindableTypes[396] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_396.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CalendarViewTemplateSettings":
				bindableType = ref _bindableTypes[397] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_397.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CarouselPanel":
				bindableType = ref _bindableTypes[398] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_398.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ColorPickerSlider":
				bindableType = ref _bindableTypes[399] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_399.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ColorSpectrum":
				bindableType = ref _bindableTypes[400] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_400.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ColumnMajorUniformToLargestGridLayout":
				bindableType = ref _bindableTypes[401] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_401.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ComboBoxTemplateSettings":
				bindableType = ref _bindableTypes[402] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_402.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CommandBarFlyoutCommandBar":
				bindableType = ref _bindableTypes[403] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_403.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CommandBarFlyoutCommandBarTemplateSettings":
				bindableType = ref _bindableTypes[404] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_404.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CommandBarTemplateSettings":
				bindableType = ref _bindableTypes[405] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_405.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CornerRadiusFilterConverter":
				bindableType = ref _bindableTypes[406] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_406.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.CornerRadiusToThicknessConverter":
				bindableType = ref _bindableTypes[407] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_407.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.GridViewItemPresenter":
				bindableType = ref _bindableTypes[408] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_408.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.GridViewItemTemplateSettings":
				bindableType = ref _bindableTypes[409] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_409.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.InfoBarPanel":
				bindableType = ref _bindableTypes[410] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_410.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.JumpListItemBackgroundConverter":
				bindableType = ref _bindableTypes[411] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_411.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.JumpListItemForegroundConverter":
				bindableType = ref _bindableTypes[412] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_412.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ListViewItemTemplateSettings":
				bindableType = ref _bindableTypes[413] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_413.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.LoopingSelector":
				bindableType = ref _bindableTypes[414] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_414.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.LoopingSelectorItem":
				bindableType = ref _bindableTypes[415] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_415.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.LoopingSelectorPanel":
				bindableType = ref _bindableTypes[416] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_416.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.MenuFlyoutItemTemplateSettings":
				bindableType = ref _bindableTypes[417] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_417.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.MenuFlyoutPresenterTemplateSettings":
				bindableType = ref _bindableTypes[418] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_418.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.MonochromaticOverlayPresenter":
				bindableType = ref _bindableTypes[419] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_419.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenter":
				bindableType = ref _bindableTypes[420] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_420.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.NavigationViewItemPresenterTemplateSettings":
				bindableType = ref _bindableTypes[421] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_421.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderItem":
				bindableType = ref _bindableTypes[422] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_422.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.PivotHeaderPanel":
				bindableType = ref _bindableTypes[423] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_423.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.PivotPanel":
				bindableType = ref _bindableTypes[424] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_424.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.RepeatButton":
				bindableType = ref _bindableTypes[425] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_425.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ScrollBar":
				bindableType = ref _bindableTypes[426] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_426.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter":
				bindableType = ref _bindableTypes[427] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_427.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.SplitViewTemplateSettings":
				bindableType = ref _bindableTypes[428] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_428.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.TabViewListView":
				bindableType = ref _bindableTypes[429] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_429.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.Thumb":
				bindableType = ref _bindableTypes[430] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_430.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.TickBar":
				bindableType = ref _bindableTypes[431] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_431.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ToggleSwitchTemplateSettings":
				bindableType = ref _bindableTypes[432] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_432.Build();
				break;
			case "Microsoft.UI.Xaml.Controls.Primitives.ToolTipTemplateSettings":
				bindableType = ref _bindableTypes[433] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_433.Build();
				break;
			// Slots 434 to 437 are the data-binding names. Once Binding's descriptor is stored in
			// slot 434, it is what both public lookups return for this name.
			case "Microsoft.UI.Xaml.Data.Binding":
				bindableType = ref _bindableTypes[434] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_434.Build();
				break;
			case "Microsoft.UI.Xaml.Data.BindingBase":
				bindableType = ref _bindableTypes[435] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_435.Build();
				break;
			case "Microsoft.UI.Xaml.Data.CollectionViewSource":
				bindableType = ref _bindableTypes[436] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_436.Build();
				break;
			case "Microsoft.UI.Xaml.Data.TemplateBinding":
				bindableType = ref _bindableTypes[437] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_437.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Block":
				bindableType = ref _bindableTypes[438] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_438.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.BlockCollection":
				bindableType = ref _bindableTypes[439] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_439.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Bold":
				bindableType = ref _bindableTypes[440] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_440.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Glyphs":
				bindableType = ref _bindableTypes[441] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_441.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Hyperlink":
				bindableType = ref _bindableTypes[442] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_442.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.InlineUIContainer":
				bindableType = ref _bindableTypes[443] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_443.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Italic":
				bindableType = ref _bindableTypes[444] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_444.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.LineBreak":
				bindableType = ref _bindableTypes[445] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_445.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Paragraph":
				bindableType = ref _bindableTypes[446] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_446.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Run":
				bindableType = ref _bindableTypes[447] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_447.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.TextHighlighterBase":
				bindableType = ref _bindableTypes[448] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_448.Build();
				break;
			case "Microsoft.UI.Xaml.Documents.Underline":
				bindableType = ref _bindableTypes[449] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_449.Build();
				break;
			case "Microsoft.UI.Xaml.Input.InputScope":
				bindableType = ref _bindableTypes[450] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_450.Build();
				break;
			case "Microsoft.UI.Xaml.Input.InputScopeName":
				bindableType = ref _bindableTypes[451] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_451.Build();
				break;
			case "Microsoft.UI.Xaml.Input.KeyboardAccelerator":
				bindableType = ref _bindableTypes[452] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_452.Build();
				break;
			case "Microsoft.UI.Xaml.Input.StandardUICommand":
				bindableType = ref _bindableTypes[453] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_453.Build();
				break;
			case "Microsoft.UI.Xaml.Input.XamlUICommand":
				bindableType = ref _bindableTypes[454] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_454.Build();
				break;
			// Slots 455 to 507 are Media names, with the brush, geometry and transform families
			// mixed together. Animation follows at 508 to 584 and Imaging at 585 to 592.
			case "Microsoft.UI.Xaml.Media.AcrylicBrush":
				bindableType = ref _bindableTypes[455] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_455.Build();
				break;
			case "Microsoft.UI.Xaml.Media.XamlCompositionBrushBase":
				bindableType = ref _bindableTypes[456] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_456.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Brush":
				bindableType = ref _bindableTypes[457] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_457.Build();
				break;
			case "Microsoft.UI.Xaml.Media.ArcSegment":
				bindableType = ref _bindableTypes[458] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_458.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PathSegment":
				bindableType = ref _bindableTypes[459] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_459.Build();
				break;
			case "Microsoft.UI.Xaml.Media.BezierSegment":
				bindableType = ref _bindableTypes[460] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_460.Build();
				break;
			case "Microsoft.UI.Xaml.Media.BitmapCache":
				bindableType = ref _bindableTypes[461] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_461.Build();
				break;
			case "Microsoft.UI.Xaml.Media.CacheMode":
				bindableType = ref _bindableTypes[462] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_462.Build();
				break;
			// CompositeTransform (463), Transform (464) and GeneralTransform (465) form a chain of
			// three independent entries. Resolving the first one fills only slot 463 in this
			// method.
			case "Microsoft.UI.Xaml.Media.CompositeTransform":
				bindableType = ref _bindableTypes[463] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_463.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Transform":
				bindableType = ref _bindableTypes[464] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_464.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GeneralTransform":
				bindableType = ref _bindableTypes[465] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_465.Build();
				break;
			case "Microsoft.UI.Xaml.Media.DesktopAcrylicBackdrop":
				bindableType = ref _bindableTypes[466] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_466.Build();
				break;
			case "Microsoft.UI.Xaml.Media.SystemBackdrop":
				bindableType = ref _bindableTypes[467] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_467.Build();
				break;
			case "Microsoft.UI.Xaml.Media.EllipseGeometry":
				bindableType = ref _bindableTypes[468] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_468.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Geometry":
				bindableType = ref _bindableTypes[469] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_469.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GeometryCollection":
				bindableType = ref _bindableTypes[470] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_470.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GeometryGroup":
				bindableType = ref _bindableTypes[471] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_471.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GradientStop":
				bindableType = ref _bindableTypes[472] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_472.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GradientStopCollection":
				bindableType = ref _bindableTypes[473] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_473.Build();
				break;
			case "Microsoft.UI.Xaml.Media.ImageBrush":
				bindableType = ref _bindableTypes[474] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_474.Build();
				break;
			case "Microsoft.UI.Xaml.Media.ImageSource":
				bindableType = ref _bindableTypes[475] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_475.Build();
				break;
			case "Microsoft.UI.Xaml.Media.LinearGradientBrush":
				bindableType = ref _bindableTypes[476] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_476.Build();
				break;
			case "Microsoft.UI.Xaml.Media.GradientBrush":
				bindableType = ref _bindableTypes[477] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_477.Build();
				break;
			case "Microsoft.UI.Xaml.Media.LineGeometry":
				bindableType = ref _bindableTypes[478] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_478.Build();
				break;
			case "Microsoft.UI.Xaml.Media.LineSegment":
				bindableType = ref _bindableTypes[479] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_479.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Matrix3DProjection":
				bindableType = ref _bindableTypes[480] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_480.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Projection":
				bindableType = ref _bindableTypes[481] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_481.Build();
				break;
			case "Microsoft.UI.Xaml.Media.MatrixTransform":
				bindableType = ref _bindableTypes[482] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_482.Build();
				break;
			case "Microsoft.UI.Xaml.Media.MicaBackdrop":
				bindableType = ref _bindableTypes[483] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_483.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PathFigure":
				bindableType = ref _bindableTypes[484] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_484.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PathFigureCollection":
				bindableType = ref _bindableTypes[485] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_485.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PathGeometry":
				bindableType = ref _bindableTypes[486] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_486.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PathSegmentCollection":
				bindableType = ref _bindableTypes[487] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_487.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PlaneProjection":
				bindableType = ref _bindableTypes[488] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_488.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PolyBezierSegment":
				bindableType = ref _bindableTypes[489] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_489.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PolyLineSegment":
				bindableType = ref _bindableTypes[490] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_490.Build();
				break;
			case "Microsoft.UI.Xaml.Media.PolyQuadraticBezierSegment":
				bindableType = ref _bindableTypes[491] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_491.Build();
				break;
			case "Microsoft.UI.Xaml.Media.QuadraticBezierSegment":
				bindableType = ref _bindableTypes[492] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_492.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RadialGradientBrush":
				bindableType = ref _bindableTypes[493] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_493.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RectangleGeometry":
				bindableType = ref _bindableTypes[494] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_494.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RotateTransform":
				bindableType = ref _bindableTypes[495] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_495.Build();
				break;
			case "Microsoft.UI.Xaml.Media.ScaleTransform":
				bindableType = ref _bindableTypes[496] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_496.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Shadow":
				bindableType = ref _bindableTypes[497] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_497.Build();
				break;
			case "Microsoft.UI.Xaml.Media.SkewTransform":
				bindableType = ref _bindableTypes[498] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_498.Build();
				break;
			case "Microsoft.UI.Xaml.Media.SolidColorBrush":
				bindableType = ref _bindableTypes[499] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_499.Build();
				break;
			case "Microsoft.UI.Xaml.Media.ThemeShadow":
				bindableType = ref _bindableTypes[500] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_500.Build();
				break;
			case "Microsoft.UI.Xaml.Media.TileBrush":
				bindableType = ref _bindableTypes[501] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_501.Build();
				break;
			case "Microsoft.UI.Xaml.Media.TransformGroup":
				bindableType = ref _bindableTypes[502] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_502.Build();
				break;
			case "Microsoft.UI.Xaml.Media.TranslateTransform":
				bindableType = ref _bindableTypes[503] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_503.Build();
				break;
			case "Microsoft.UI.Xaml.Media.XamlLight":
				bindableType = ref _bindableTypes[504] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_504.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RevealBackgroundBrush":
				bindableType = ref _bindableTypes[505] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_505.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RevealBrush":
				bindableType = ref _bindableTypes[506] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_506.Build();
				break;
			case "Microsoft.UI.Xaml.Media.RevealBorderBrush":
				bindableType = ref _bindableTypes[507] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_507.Build();
				break;
			// Slot 508 starts the Animation names, which end with TimelineCollection at slot 584.
			case "Microsoft.UI.Xaml.Media.Animation.AddDeleteThemeTransition":
				bindableType = ref _bindableTypes[508] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_508.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.Transition":
				bindableType = ref _bindableTypes[509] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_509.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.BackEase":
				bindableType = ref _bindableTypes[510] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_510.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EasingFunctionBase":
				bindableType = ref _bindableTypes[511] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_511.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.BeginStoryboard":
				bindableType = ref _bindableTypes[512] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_512.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.BounceEase":
				bindableType = ref _bindableTypes[513] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_513.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.CircleEase":
				bindableType = ref _bindableTypes[514] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_514.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ColorAnimation":
				bindableType = ref _bindableTypes[515] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_515.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.Timeline":
				bindableType = ref _bindableTypes[516] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_516.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ColorAnimationUsingKeyFrames":
				bindableType = ref _bindableTypes[517] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_517.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ColorKeyFrameCollection":
				bindableType = ref _bindableTypes[518] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_518.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.CommonNavigationTransitionInfo":
				bindableType = ref _bindableTypes[519] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_519.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.NavigationTransitionInfo":
				bindableType = ref _bindableTypes[520] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_520.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ContentThemeTransition":
				bindableType = ref _bindableTypes[521] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_521.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ContinuumNavigationTransitionInfo":
				bindableType = ref _bindableTypes[522] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_522.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.CubicEase":
				bindableType = ref _bindableTypes[523] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_523.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DiscreteColorKeyFrame":
				bindableType = ref _bindableTypes[524] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_524.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ColorKeyFrame":
				bindableType = ref _bindableTypes[525] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_525.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DiscreteDoubleKeyFrame":
				bindableType = ref _bindableTypes[526] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_526.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrame":
				bindableType = ref _bindableTypes[527] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_527.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DiscreteObjectKeyFrame":
				bindableType = ref _bindableTypes[528] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_528.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ObjectKeyFrame":
				bindableType = ref _bindableTypes[529] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_529.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DiscretePointKeyFrame":
				bindableType = ref _bindableTypes[530] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_530.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PointKeyFrame":
				bindableType = ref _bindableTypes[531] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_531.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DoubleAnimation":
				bindableType = ref _bindableTypes[532] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_532.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DoubleAnimationUsingKeyFrames":
				bindableType = ref _bindableTypes[533] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_533.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DoubleKeyFrameCollection":
				bindableType = ref _bindableTypes[534] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_534.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DragItemThemeAnimation":
				bindableType = ref _bindableTypes[535] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_535.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DragOverThemeAnimation":
				bindableType = ref _bindableTypes[536] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_536.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DrillInNavigationTransitionInfo":
				bindableType = ref _bindableTypes[537] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_537.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DrillInThemeAnimation":
				bindableType = ref _bindableTypes[538] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_538.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DrillOutThemeAnimation":
				bindableType = ref _bindableTypes[539] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_539.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.DropTargetItemThemeAnimation":
				bindableType = ref _bindableTypes[540] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_540.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EasingColorKeyFrame":
				bindableType = ref _bindableTypes[541] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_541.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EasingDoubleKeyFrame":
				bindableType = ref _bindableTypes[542] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_542.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EasingPointKeyFrame":
				bindableType = ref _bindableTypes[543] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_543.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EdgeUIThemeTransition":
				bindableType = ref _bindableTypes[544] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_544.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ElasticEase":
				bindableType = ref _bindableTypes[545] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_545.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EntranceNavigationTransitionInfo":
				bindableType = ref _bindableTypes[546] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_546.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.EntranceThemeTransition":
				bindableType = ref _bindableTypes[547] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_547.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ExponentialEase":
				bindableType = ref _bindableTypes[548] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_548.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.FadeInThemeAnimation":
				bindableType = ref _bindableTypes[549] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_549.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.FadeOutThemeAnimation":
				bindableType = ref _bindableTypes[550] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_550.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.KeySpline":
				bindableType = ref _bindableTypes[551] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_551.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.LinearColorKeyFrame":
				bindableType = ref _bindableTypes[552] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_552.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.LinearDoubleKeyFrame":
				bindableType = ref _bindableTypes[553] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_553.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.LinearPointKeyFrame":
				bindableType = ref _bindableTypes[554] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_554.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.NavigationThemeTransition":
				bindableType = ref _bindableTypes[555] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_555.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ObjectAnimationUsingKeyFrames":
				bindableType = ref _bindableTypes[556] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_556.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ObjectKeyFrameCollection":
				bindableType = ref _bindableTypes[557] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_557.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PaneThemeTransition":
				bindableType = ref _bindableTypes[558] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_558.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PointAnimation":
				bindableType = ref _bindableTypes[559] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_559.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PointAnimationUsingKeyFrames":
				bindableType = ref _bindableTypes[560] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_560.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PointerDownThemeAnimation":
				bindableType = ref _bindableTypes[561] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_561.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PointerUpThemeAnimation":
				bindableType = ref _bindableTypes[562] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_562.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PopInThemeAnimation":
				bindableType = ref _bindableTypes[563] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_563.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PopOutThemeAnimation":
				bindableType = ref _bindableTypes[564] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_564.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PopupThemeTransition":
				bindableType = ref _bindableTypes[565] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_565.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.PowerEase":
				bindableType = ref _bindableTypes[566] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_566.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.QuadraticEase":
				bindableType = ref _bindableTypes[567] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_567.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.QuarticEase":
				bindableType = ref _bindableTypes[568] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_568.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.QuinticEase":
				bindableType = ref _bindableTypes[569] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_569.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.ReorderThemeTransition":
				bindableType = ref _bindableTypes[570] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_570.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.RepositionThemeAnimation":
				bindableType = ref _bindableTypes[571] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_571.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.RepositionThemeTransition":
				bindableType = ref _bindableTypes[572] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_572.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SineEase":
				bindableType = ref _bindableTypes[573] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_573.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SlideNavigationTransitionInfo":
				bindableType = ref _bindableTypes[574] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_574.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SplineColorKeyFrame":
				bindableType = ref _bindableTypes[575] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_575.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SplineDoubleKeyFrame":
				bindableType = ref _bindableTypes[576] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_576.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SplinePointKeyFrame":
				bindableType = ref _bindableTypes[577] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_577.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SplitCloseThemeAnimation":
				bindableType = ref _bindableTypes[578] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_578.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SplitOpenThemeAnimation":
				bindableType = ref _bindableTypes[579] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_579.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.Storyboard":
				bindableType = ref _bindableTypes[580] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_580.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo":
				bindableType = ref _bindableTypes[581] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_581.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SwipeBackThemeAnimation":
				bindableType = ref _bindableTypes[582] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_582.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.SwipeHintThemeAnimation":
				bindableType = ref _bindableTypes[583] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_583.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Animation.TimelineCollection":
				bindableType = ref _bindableTypes[584] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_584.Build();
				break;
			// Slots 585 to 592 are the Imaging names and 593 to 595 the Media3D names, followed by
			// single entries for Navigation (596) and Printing (597).
			case "Microsoft.UI.Xaml.Media.Imaging.BitmapImage":
				bindableType = ref _bindableTypes[585] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_585.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.BitmapSource":
				bindableType = ref _bindableTypes[586] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_586.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap":
				bindableType = ref _bindableTypes[587] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_587.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource":
				bindableType = ref _bindableTypes[588] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_588.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.SurfaceImageSource":
				bindableType = ref _bindableTypes[589] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_589.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.SvgImageSource":
				bindableType = ref _bindableTypes[590] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_590.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.VirtualSurfaceImageSource":
				bindableType = ref _bindableTypes[591] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_591.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Imaging.WriteableBitmap":
				bindableType = ref _bindableTypes[592] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_592.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Media3D.CompositeTransform3D":
				bindableType = ref _bindableTypes[593] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_593.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Media3D.Transform3D":
				bindableType = ref _bindableTypes[594] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_594.Build();
				break;
			case "Microsoft.UI.Xaml.Media.Media3D.PerspectiveTransform3D":
				bindableType = ref _bindableTypes[595] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_595.Build();
				break;
			case "Microsoft.UI.Xaml.Navigation.PageStackEntry":
				bindableType = ref _bindableTypes[596] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_596.Build();
				break;
			case "Microsoft.UI.Xaml.Printing.PrintDocument":
				bindableType = ref _bindableTypes[597] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_597.Build();
				break;
			// Slots 598 to 604 are the Shapes names, with the base Shape at 599 between Ellipse
			// and Line.
			case "Microsoft.UI.Xaml.Shapes.Ellipse":
				bindableType = ref _bindableTypes[598] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_598.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Shape":
				bindableType = ref _bindableTypes[599] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_599.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Line":
				bindableType = ref _bindableTypes[600] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_600.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Path":
				bindableType = ref _bindableTypes[601] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_601.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Polygon":
				bindableType = ref _bindableTypes[602] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_602.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Polyline":
				bindableType = ref _bindableTypes[603] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_603.Build();
				break;
			case "Microsoft.UI.Xaml.Shapes.Rectangle":
				bindableType = ref _bindableTypes[604] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_604.Build();
				break;
			// Slots 605 to 618 hold names from the UI platform and add-on libraries, ending with
			// three canvas controls at 616 to 618.
			case "Uno.Media.StreamGeometry":
				bindableType = ref _bindableTypes[605] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_605.Build();
				break;
			case "Uno.UI.Controls.FauxGradientBorderPresenter":
				bindableType = ref _bindableTypes[606] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_606.Build();
				break;
			case "Uno.UI.Controls.ManagedItemsStackPanel":
				bindableType = ref _bindableTypes[607] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_607.Build();
				break;
			// Slot 608. "Uno.UI.Controls.Legacy.ProgressRing" and
			// "Microsoft.UI.Xaml.Controls.ProgressRing" at slot 309 are separate keys, as are the
			// two ProgressRingTemplateSettings names at 310 and 609. The namespace decides which
			// descriptor a caller gets.
			case "Uno.UI.Controls.Legacy.ProgressRing":
				bindableType = ref _bindableTypes[608] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_608.Build();
				break;
			case "Uno.UI.Controls.Legacy.Primitives.ProgressRingTemplateSettings":
				bindableType = ref _bindableTypes[609] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_609.Build();
				break;
			case "Uno.UI.Xaml.Controls.AlcContentHost":
				bindableType = ref _bindableTypes[610] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_610.Build();
				break;
			case "CommunityToolkit.WinUI.Lottie.LottieVisualSource":
				bindableType = ref _bindableTypes[611] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_611.Build();
				break;
			case "CommunityToolkit.WinUI.Lottie.LottieVisualSourceBase":
				bindableType = ref _bindableTypes[612] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_612.Build();
				break;
			case "CommunityToolkit.WinUI.Lottie.ThemableLottieVisualSource":
				bindableType = ref _bindableTypes[613] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_613.Build();
				break;
			case "Uno.Diagnostics.UI.DiagnosticsOverlay":
				bindableType = ref _bindableTypes[614] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_614.Build();
				break;
			case "Uno.UI.Toolkit.ElevatedView":
				bindableType = ref _bindableTypes[615] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_615.Build();
				break;
			case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasAnimatedControl":
				bindableType = ref _bindableTypes[616] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_616.Build();
				break;
			case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl":
				bindableType = ref _bindableTypes[617] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_617.Build();
				break;
			case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasSwapChainPanel":
				bindableType = ref _bindableTypes[618] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_618.Build();
				break;
			// The IxvoTia types take the last slots, 619 to 768. A new entry needs the next free
			// index and a larger array, or it will throw IndexOutOfRangeException.
			case "IxvoTia.DashboardAvatarView":
				bindableType = ref _bindableTypes[619] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_619.Build();
				break;
			case "IxvoTia.DashboardPane":
				bindableType = ref _bindableTypes[620] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_620.Build();
				break;
			case "IxvoTia.DesktopSidebarDivider":
				bindableType = ref _bindableTypes[621] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_621.Build();
				break;
			case "IxvoTia.DesktopTitleBar":
				bindableType = ref _bindableTypes[622] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_622.Build();
				break;
			case "IxvoTia.DesktopComposerTextView":
				bindableType = ref _bindableTypes[623] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_623.Build();
				break;
			// App names are keyed by their IxvoTia namespace. Names that differ only in their
			// ending, such as DetailCell (625) and DetailsTableView (626), are unrelated entries.
			case "IxvoTia.ActivityCell":
				bindableType = ref _bindableTypes[624] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_624.Build();
				break;
			case "IxvoTia.DetailCell":
				bindableType = ref _bindableTypes[625] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_625.Build();
				break;
			case "IxvoTia.DetailsTableView":
				bindableType = ref _bindableTypes[626] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_626.Build();
				break;
			case "IxvoTia.OverView":
				bindableType = ref _bindableTypes[627] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_627.Build();
				break;
			case "IxvoTia.ShareProgressView":
				bindableType = ref _bindableTypes[628] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_628.Build();
				break;
			case "IxvoTia.VideoTrimmerView":
				bindableType = ref _bindableTypes[629] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_629.Build();
				break;
			case "IxvoTia.SummaryCell":
				bindableType = ref _bindableTypes[630] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_630.Build();
				break;
			case "IxvoTia.SummaryTableView":
				bindableType = ref _bindableTypes[631] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_631.Build();
				break;
			case "IxvoTia.AnnouncementCell":
				bindableType = ref _bindableTypes[632] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_632.Build();
				break;
			case "IxvoTia.DisconnectionReasonCell":
				bindableType = ref _bindableTypes[633] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_633.Build();
				break;
			case "IxvoTia.TranscriptBubbleCell":
				bindableType = ref _bindableTypes[634] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_634.Build();
				break;
			case "IxvoTia.TranscriptTableView":
				bindableType = ref _bindableTypes[635] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_635.Build();
				break;
			case "IxvoTia.UnderView":
				bindableType = ref _bindableTypes[636] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_636.Build();
				break;
			case "IxvoTia.SimpleRadioControl":
				bindableType = ref _bindableTypes[637] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_637.Build();
				break;
			case "IxvoTia.AccessoryView":
				bindableType = ref _bindableTypes[638] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_638.Build();
				break;
			case "IxvoTia.AltButton":
				bindableType = ref _bindableTypes[639] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_639.Build();
				break;
			case "IxvoTia.AttachmentCell":
				bindableType = ref _bindableTypes[640] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_640.Build();
				break;
			case "IxvoTia.AttachmentsView":
				bindableType = ref _bindableTypes[641] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_641.Build();
				break;
			case "IxvoTia.MainButton":
				bindableType = ref _bindableTypes[642] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_642.Build();
				break;
			case "IxvoTia.DictationWaveformView":
				bindableType = ref _bindableTypes[643] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_643.Build();
				break;
			case "IxvoTia.MitraField":
				bindableType = ref _bindableTypes[644] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_644.Build();
				break;
			case "IxvoTia.AssistantAvatarMotionView":
				bindableType = ref _bindableTypes[645] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_645.Build();
				break;
			case "IxvoTia.AssistantCell":
				bindableType = ref _bindableTypes[646] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_646.Build();
				break;
			case "IxvoTia.DMTableViewCell":
				bindableType = ref _bindableTypes[647] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_647.Build();
				break;
			case "IxvoTia.PinnedAssistantButton":
				bindableType = ref _bindableTypes[648] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_648.Build();
				break;
			case "IxvoTia.ReceptionistBadge":
				bindableType = ref _bindableTypes[649] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_649.Build();
				break;
			case "IxvoTia.AssistantDetailTabControl":
				bindableType = ref _bindableTypes[650] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_650.Build();
				break;
			case "IxvoTia.AssistantHeaderView":
				bindableType = ref _bindableTypes[651] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_651.Build();
				break;
			case "IxvoTia.AssistantMessageCell":
				bindableType = ref _bindableTypes[652] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_652.Build();
				break;
			// Slot 653. Related names such as AssistantMessageCell (652), MessageCell (653),
			// ChatCell (654) and UserMessageCell (675) each have their own slot. A lookup resolves
			// only the exact name given and never substitutes a related cell's descriptor.
			case "IxvoTia.MessageCell":
				bindableType = ref _bindableTypes[653] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_653.Build();
				break;
			case "IxvoTia.ChatCell":
				bindableType = ref _bindableTypes[654] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_654.Build();
				break;
			case "IxvoTia.AttachmentAudioCardView":
				bindableType = ref _bindableTypes[655] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_655.Build();
				break;
			case "IxvoTia.AttachmentAudioTileView":
				bindableType = ref _bindableTypes[656] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_656.Build();
				break;
			case "IxvoTia.AttachmentDeckCell":
				bindableType = ref _bindableTypes[657] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_657.Build();
				break;
			case "IxvoTia.AttachmentFileView":
				bindableType = ref _bindableTypes[658] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_658.Build();
				break;
			case "IxvoTia.AttachmentImageView":
				bindableType = ref _bindableTypes[659] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_659.Build();
				break;
			case "IxvoTia.AttachmentVideoView":
				bindableType = ref _bindableTypes[660] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_660.Build();
				break;
			case "IxvoTia.CompactAudioPlayerView":
				bindableType = ref _bindableTypes[661] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_661.Build();
				break;
			case "IxvoTia.SeekableWaveformView":
				bindableType = ref _bindableTypes[662] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_662.Build();
				break;
			case "IxvoTia.BubbleView":
				bindableType = ref _bindableTypes[663] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_663.Build();
				break;
			case "IxvoTia.PeerAvatarBadge":
				bindableType = ref _bindableTypes[664] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_664.Build();
				break;
			case "IxvoTia.TypingDots":
				bindableType = ref _bindableTypes[665] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_665.Build();
				break;
			case "IxvoTia.CollaborationParticipantsView":
				bindableType = ref _bindableTypes[666] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_666.Build();
				break;
			case "IxvoTia.CollaborationCell":
				bindableType = ref _bindableTypes[667] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_667.Build();
				break;
			case "IxvoTia.DateCell":
				bindableType = ref _bindableTypes[668] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_668.Build();
				break;
			case "IxvoTia.EmojiSheet":
				bindableType = ref _bindableTypes[669] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_669.Build();
				break;
			case "IxvoTia.MessageCardCell":
				bindableType = ref _bindableTypes[670] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_670.Build();
				break;
			case "IxvoTia.FleetGridView":
				bindableType = ref _bindableTypes[671] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_671.Build();
				break;
			case "IxvoTia.ThinkingDotView":
				bindableType = ref _bindableTypes[672] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_672.Build();
				break;
			case "IxvoTia.TapbackBadge":
				bindableType = ref _bindableTypes[673] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_673.Build();
				break;
			case "IxvoTia.TapbackPicker":
				bindableType = ref _bindableTypes[674] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_674.Build();
				break;
			case "IxvoTia.UserMessageCell":
				bindableType = ref _bindableTypes[675] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_675.Build();
				break;
			case "IxvoTia.ChatTableView":
				bindableType = ref _bindableTypes[676] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_676.Build();
				break;
			case "IxvoTia.CollaborationTurnView":
				bindableType = ref _bindableTypes[677] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_677.Build();
				break;
			case "IxvoTia.ContactMentionPickerView":
				bindableType = ref _bindableTypes[678] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_678.Build();
				break;
			case "IxvoTia.ImagePageView":
				bindableType = ref _bindableTypes[679] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_679.Build();
				break;
			case "IxvoTia.ScrollToBottomButton":
				bindableType = ref _bindableTypes[680] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_680.Build();
				break;
			case "IxvoTia.MitraCircle":
				bindableType = ref _bindableTypes[681] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_681.Build();
				break;
			case "IxvoTia.DaltaliaView":
				bindableType = ref _bindableTypes[682] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_682.Build();
				break;
			case "IxvoTia.WelcomeView":
				bindableType = ref _bindableTypes[683] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_683.Build();
				break;
			case "IxvoTia.AudioControls":
				bindableType = ref _bindableTypes[684] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_684.Build();
				break;
			case "IxvoTia.GlassView":
				bindableType = ref _bindableTypes[685] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_685.Build();
				break;
			case "IxvoTia.CombinedAvatarView":
				bindableType = ref _bindableTypes[686] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_686.Build();
				break;
			case "IxvoTia.DazzleView":
				bindableType = ref _bindableTypes[687] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_687.Build();
				break;
			case "IxvoTia.FringeView":
				bindableType = ref _bindableTypes[688] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_688.Build();
				break;
			case "IxvoTia.DesktopComposerFade":
				bindableType = ref _bindableTypes[689] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_689.Build();
				break;
			case "IxvoTia.ComposerAccessoryView":
				bindableType = ref _bindableTypes[690] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_690.Build();
				break;
			case "IxvoTia.KeyboardField":
				bindableType = ref _bindableTypes[691] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_691.Build();
				break;
			case "IxvoTia.LinkControl":
				bindableType = ref _bindableTypes[692] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_692.Build();
				break;
			case "IxvoTia.ListCell":
				bindableType = ref _bindableTypes[693] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_693.Build();
				break;
			case "IxvoTia.DaltaliaSwitch":
				bindableType = ref _bindableTypes[694] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_694.Build();
				break;
			// Slot 695. Keys are case-sensitive, so "IxvoTia.AxButton" would not match this entry
			// and would return null.
			case "IxvoTia.AXButton":
				bindableType = ref _bindableTypes[695] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_695.Build();
				break;
			case "IxvoTia.PlayButton":
				bindableType = ref _bindableTypes[696] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_696.Build();
				break;
			case "IxvoTia.RadioControl":
				bindableType = ref _bindableTypes[697] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_697.Build();
				break;
			case "IxvoTia.SpinnerView":
				bindableType = ref _bindableTypes[698] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_698.Build();
				break;
			case "IxvoTia.VideoView":
				bindableType = ref _bindableTypes[699] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_699.Build();
				break;
			// Slot 700. "IxvoTia.Face" is a complete key on its own. The names ending in Face,
			// from AssistantFace at 702 through SetupChecklistFace at 713, are separate entries,
			// and a lookup for any of them does not reach this one.
			case "IxvoTia.Face":
				bindableType = ref _bindableTypes[700] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_700.Build();
				break;
			case "IxvoTia.Card":
				bindableType = ref _bindableTypes[701] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_701.Build();
				break;
			case "IxvoTia.AssistantFace":
				bindableType = ref _bindableTypes[702] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_702.Build();
				break;
			case "IxvoTia.StatBox":
				bindableType = ref _bindableTypes[703] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_703.Build();
				break;
			case "IxvoTia.StatView":
				bindableType = ref _bindableTypes[704] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_704.Build();
				break;
			case "IxvoTia.DesktopFace":
				bindableType = ref _bindableTypes[705] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_705.Build();
				break;
			case "IxvoTia.NoticeFace":
				bindableType = ref _bindableTypes[706] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_706.Build();
				break;
			case "IxvoTia.DocketRowView":
				bindableType = ref _bindableTypes[707] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_707.Build();
				break;
			case "IxvoTia.DocketFace":
				bindableType = ref _bindableTypes[708] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_708.Build();
				break;
			case "IxvoTia.MinutesFace":
				bindableType = ref _bindableTypes[709] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_709.Build();
				break;
			case "IxvoTia.ReferralFace":
				bindableType = ref _bindableTypes[710] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_710.Build();
				break;
			case "IxvoTia.ReviewFace":
				bindableType = ref _bindableTypes[711] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_711.Build();
				break;
			case "IxvoTia.ServerCardFace":
				bindableType = ref _bindableTypes[712] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_712.Build();
				break;
			case "IxvoTia.SetupChecklistFace":
				bindableType = ref _bindableTypes[713] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_713.Build();
				break;
			case "IxvoTia.LiveCallControlButton":
				bindableType = ref _bindableTypes[714] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_714.Build();
				break;
			case "IxvoTia.LiveCallControlsView":
				bindableType = ref _bindableTypes[715] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_715.Build();
				break;
			case "IxvoTia.ConnectingStatusView":
				bindableType = ref _bindableTypes[716] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_716.Build();
				break;
			case "IxvoTia.LiveTranscriptBubbleCell":
				bindableType = ref _bindableTypes[717] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_717.Build();
				break;
			case "IxvoTia.LiveTranscriptTableView":
				bindableType = ref _bindableTypes[718] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_718.Build();
				break;
			case "IxvoTia.CountryCodePicker":
				bindableType = ref _bindableTypes[719] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_719.Build();
				break;
			case "IxvoTia.DigitView":
				bindableType = ref _bindableTypes[720] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_720.Build();
				break;
			case "IxvoTia.ValidateField":
				bindableType = ref _bindableTypes[721] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_721.Build();
				break;
			case "IxvoTia.HeardAboutOptionView":
				bindableType = ref _bindableTypes[722] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_722.Build();
				break;
			case "IxvoTia.O3CardItemView":
				bindableType = ref _bindableTypes[723] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_723.Build();
				break;
			case "IxvoTia.VerifyItemView":
				bindableType = ref _bindableTypes[724] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_724.Build();
				break;
			case "IxvoTia.CreditPackSelect":
				bindableType = ref _bindableTypes[725] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_725.Build();
				break;
			case "IxvoTia.DaltaliaButton":
				bindableType = ref _bindableTypes[726] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_726.Build();
				break;
			case "IxvoTia.PaywallCompareView":
				bindableType = ref _bindableTypes[727] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_727.Build();
				break;
			case "IxvoTia.PlanSelect":
				bindableType = ref _bindableTypes[728] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_728.Build();
				break;
			case "IxvoTia.AppearanceIconCell":
				bindableType = ref _bindableTypes[729] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_729.Build();
				break;
			case "IxvoTia.AppearanceSampleCell":
				bindableType = ref _bindableTypes[730] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_730.Build();
				break;
			case "IxvoTia.AppearanceThemeCell":
				bindableType = ref _bindableTypes[731] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_731.Build();
				break;
			case "IxvoTia.ArchivedConversationCell":
				bindableType = ref _bindableTypes[732] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_732.Build();
				break;
			case "IxvoTia.AdditionalSetupItemView":
				bindableType = ref _bindableTypes[733] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_733.Build();
				break;
			case "IxvoTia.SetupStepView":
				bindableType = ref _bindableTypes[734] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_734.Build();
				break;
			case "IxvoTia.SetupVideoCardView":
				bindableType = ref _bindableTypes[735] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_735.Build();
				break;
			case "IxvoTia.IntroductionOptionCell":
				bindableType = ref _bindableTypes[736] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_736.Build();
				break;
			case "IxvoTia.IntroductionSwitchCell":
				bindableType = ref _bindableTypes[737] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_737.Build();
				break;
			case "IxvoTia.IntroductionTranscriptCell":
				bindableType = ref _bindableTypes[738] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_738.Build();
				break;
			case "IxvoTia.IntroductionPlayerCell":
				bindableType = ref _bindableTypes[739] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_739.Build();
				break;
			case "IxvoTia.IntroductionActionCell":
				bindableType = ref _bindableTypes[740] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_740.Build();
				break;
			case "IxvoTia.IntroductionValueCell":
				bindableType = ref _bindableTypes[741] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_741.Build();
				break;
			case "IxvoTia.IntroductionContactCell":
				bindableType = ref _bindableTypes[742] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_742.Build();
				break;
			case "IxvoTia.ConnectorCell":
				bindableType = ref _bindableTypes[743] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_743.Build();
				break;
			case "IxvoTia.ConnectorDetailCell":
				bindableType = ref _bindableTypes[744] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_744.Build();
				break;
			case "IxvoTia.McpCheckCell":
				bindableType = ref _bindableTypes[745] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_745.Build();
				break;
			case "IxvoTia.McpCheckMark":
				bindableType = ref _bindableTypes[746] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_746.Build();
				break;
			case "IxvoTia.McpProblemView":
				bindableType = ref _bindableTypes[747] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_747.Build();
				break;
			case "IxvoTia.ContactCell":
				bindableType = ref _bindableTypes[748] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_748.Build();
				break;
			case "IxvoTia.ContactDetailCell":
				bindableType = ref _bindableTypes[749] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_749.Build();
				break;
			case "IxvoTia.ContactDetailHeaderView":
				bindableType = ref _bindableTypes[750] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_750.Build();
				break;
			case "IxvoTia.MemoryDocumentCell":
				bindableType = ref _bindableTypes[751] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_751.Build();
				break;
			case "IxvoTia.MemoryCell":
				bindableType = ref _bindableTypes[752] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_752.Build();
				break;
			case "IxvoTia.KnowledgeSourceCell":
				bindableType = ref _bindableTypes[753] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_753.Build();
				break;
			case "IxvoTia.FolderCell":
				bindableType = ref _bindableTypes[754] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_754.Build();
				break;
			case "IxvoTia.GraphNodeView":
				bindableType = ref _bindableTypes[755] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_755.Build();
				break;
			case "IxvoTia.MemoryGraphView":
				bindableType = ref _bindableTypes[756] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_756.Build();
				break;
			case "IxvoTia.PermissionCell":
				bindableType = ref _bindableTypes[757] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_757.Build();
				break;
			case "IxvoTia.SettingsCell":
				bindableType = ref _bindableTypes[758] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_758.Build();
				break;
			// Slot 759. Its casing differs from McpCheckCell, McpCheckMark and McpProblemView at
			// 745 to 747. Because matching is ordinal, each name must be requested with exactly
			// the capitalisation shown.
			case "IxvoTia.MCPCardView":
				bindableType = ref _bindableTypes[759] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_759.Build();
				break;
			case "IxvoTia.SettingsFooterView":
				bindableType = ref _bindableTypes[760] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_760.Build();
				break;
			case "IxvoTia.SettingsHeaderView":
				bindableType = ref _bindableTypes[761] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_761.Build();
				break;
			case "IxvoTia.SettingsSectionFooterView":
				bindableType = ref _bindableTypes[762] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_762.Build();
				break;
			case "IxvoTia.DesktopSettingsSectionHeader":
				bindableType = ref _bindableTypes[763] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_763.Build();
				break;
			case "IxvoTia.VaultFieldCell":
				bindableType = ref _bindableTypes[764] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_764.Build();
				break;
			case "IxvoTia.VoiceCell":
				bindableType = ref _bindableTypes[765] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_765.Build();
				break;
			case "IxvoTia.NameValueCell":
				bindableType = ref _bindableTypes[766] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_766.Build();
				break;
			case "IxvoTia.VoiceTabCell":
				bindableType = ref _bindableTypes[767] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_767.Build();
				break;
			case "IxvoTia.VoicePreviewCell":
				bindableType = ref _bindableTypes[768] ;
				if (bindableType is not null)
				{
					break;
				}

				bindableType = MetadataBuilder_768.Build();
				break;

		}
		// Reads through whichever location the ref last pointed to. For a listed name that is the
		// array slot, now filled unless Build() returned null; for an unknown name it is _null.
		return bindableType;

	}

	/// <summary>
	/// Resolves by Type.FullName, so a Type gives the same result as its full-name string and both
	/// share the slot cache. Types whose FullName differs from the listed form return null: nested
	/// types use '+' (for example "Outer+Inner"), closed generics carry a backtick and a bracketed
	/// argument list, and arrays end in "[]". A generic type parameter has a null FullName, which
	/// also returns null.
	/// </summary>
	public global::Uno.UI.DataBinding.IBindableType GetBindableTypeByType(global::System.Type type)
	{
		// A null type argument causes a NullReferenceException on the FullName access, before any
		// lookup is made.
		return GetBindableTypeByFullName(type.FullName);
	}

	/// <summary>
	/// Holds one slot per case, indexed 0 to 768, so 768 + 1 = 769 elements. As an instance field,
	/// each provider object starts with every slot null and builds its own descriptors. Only the
	/// switch cases write to the slots, and nothing clears them, so a filled slot lasts as long as
	/// the provider.
	/// </summary>
	private readonly global::Uno.UI.DataBinding.IBindableType[] _bindableTypes = new global::Uno.UI.DataBinding.IBindableType[769];
}
