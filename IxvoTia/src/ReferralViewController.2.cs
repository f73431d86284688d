/*
 * Shows the user's referral code and the friends who joined with it, in a table whose first
 * section header is a hero view with copy and share buttons and whose last section footer is a
 * footer view. Setup shows the cached code from user defaults, or a spinner when there is none,
 * then fetches referral info. A failed fetch retries once after a second, then shows a warning
 * toast. Results are applied on the main queue: the row model is rebuilt, the code is saved back
 * to user defaults and the table reloads. A bottom toast slides up and fades in, and its pending
 * hide is cancelled whenever a new toast appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    public class ReferralViewController : SettingsTableViewController
    {
        private sealed record ReferralEntry (string name, string createdAt, bool resetEarned);
		public override bool showsFringeOnTabSwitch => true;
        
    	private readonly ReferralHeroView heroView = new ReferralHeroView();
		private readonly ReferralFooterView footerView = new ReferralFooterView();
		private readonly SpinnerView spinner = new (SpinnerView.Size.medium);
		private readonly GlassView toastView = GlassView.glass(Theme.glassStyle);
		private readonly ImageView toastIcon = new (null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		private readonly Label toastLabel = new( null, null );

		private DispatchWorkItem? toastHideWorkItem;

		private sealed class Info
		{
			public string code = "";
			public List<ReferralEntry> referrals = [];
		}

		private Info? info;
		
		private string code = Observers.userDefaults.myReferralCode ?? "";

		private abstract record Row
		{
		   public sealed record Referral : Row
		   {
		       public ReferralEntry entry { get; init; }

		       public Referral(ReferralEntry entry) { this.entry = entry; }

		       public void Deconstruct(out ReferralEntry entry)
		       {
		           entry = this.entry;
		       }
		   }

		   public sealed record EmptyState : Row;
		}

		/// <summary>
		/// Null info yields no row sections; otherwise there is exactly one section, with a
		/// Referral row per entry or a single EmptyState row. Two referrals give [[Referral,
		/// Referral]]; zero give [[EmptyState]].
		/// </summary>
		private List<List<Row>> rows => info is null ? [] : [info.referrals.Count > 0 ? [.. info.referrals.Select(entry => (Row)new Row.Referral(entry))] : [new Row.EmptyState()]];
        
		public ReferralViewController() : base( true ) { }

        public override void setupSubviews() 
        {
			base.setupSubviews();

			title = "Invite a Friend".localized;
			
			tableView.separatorColor = Theme.separator;
			tableView.rowHeight = Units.s(56);
			
			heroView.copyButton.addAction(onCopyTapped);
			heroView.shareButton.addAction(onShareTapped);
			// The footer stays invisible until the first successful apply or the final failed
			// fetch fades it in.
			footerView.alpha = 0;
			
			spinner.hidesWhenStopped = true;
			view.addSubview(spinner);
			
			// With no cached code the hero stays hidden behind the spinner until apply reveals it.
			if ( code.Length == 0 )
			{
				spinner.startAnimating();
				heroView.isHidden = true;
			}
			else
			{
				heroView.codeLabel.text = code;
			}
			
			toastView.applyFixedCorners(Units.s(14));
			toastView.alpha = 0;
			toastView.isUserInteractionEnabled = false;
			view.addSubview(toastView);
			
			toastIcon.image = ImageDaltalia.daltalia("checkmark.circle.fill");
			toastIcon.tintColor = Theme.checkmarkTint;
			toastView.addSubview(toastIcon);
			toastView.addSubview(toastLabel);

			NotificationCenter.publisher(NotificationAppStoreObserver.subscriptionStateDidChange).sink(scope, _ =>
			{
				tableView.isHidden = false;
			});
			
			loadInfo();
        }

        public override void colorSubviews()
        {
			base.colorSubviews();
			
			view.backgroundColor = Theme.backMain;
			tableView.separatorColor = Theme.separator;
			tableView.headerPen = new(FontDaltalia.medium(14 * Units.S), Theme.textSubtle, Alignment.x | Alignment.y);
			
			spinner.color = Theme.textTitle;
			heroView.colorSubviews();
			toastView.applyGlass(Theme.glassStyle);
			
			// Reloading makes visible cells pick up the new theme colors.
			tableView.reloadData();
        }

        public override void layoutSubviews() 
        {
			base.layoutSubviews();
			
			spinner.center(0, 0, Units.s(24), Units.s(24));
			
			// The pen is set before layoutToast because the label's textHeight depends on its
			// font.
			toastLabel.pen = new(FontDaltalia.medium(14 * Units.S), Theme.textTitle, Alignment.x | Alignment.y);
			
			// A hidden toast stays 6 units below its rest spot, so a relayout doesn't move it and
			// the next showToast can slide it up.
			var y = toastView.alpha < 0.01 ? Units.s(6) : 0;
			layoutToast(y);
        }
		
		private void loadInfo( bool retry = true )
		{
			DaltaliaAPI.fetchReferralInfo(
				attributes => DispatchQueue.main.@async(() => apply(attributes)),
				messageForUser => DispatchQueue.main.@async(() =>
				{
					if ( retry )
					{
						// The retry runs with retry false, so a second failure falls through to
						// the warning instead of looping.
						DispatchQueue.main.asyncAfter( 1.0, () => loadInfo(false) );
						return;
					}
					
					spinner.stopAnimating();
					ViewAnimation.animate( 0.3, () => footerView.alpha = 1);
					showToast("Couldn't load referral info".localized, true);
				})
			);
		}
		
		private void apply(Dictionary<string, object?> attributes)
		{
			// Missing fields get defaults: code becomes "", referrals an empty list, a name "A
			// friend", and resetEarned false.
			var info = new Info
			{
				code = attributes.@string("code") ?? "",
				referrals = attributes.maps("referrals")?.Select(entry => new ReferralEntry(
					name: entry.@string("name")??"A friend".localized, 
					createdAt: entry.@string("createdAt"), 
					resetEarned: entry.@bool("resetEarned") ?? false
				)).ToList() ?? []
			};

			// This is true only on the first apply, so the footer fades in once.
			bool wasEmpty = this.info is null;
			this.info = info;
			
			spinner.stopAnimating();
			
			code = info.code;
			// Caching the code lets the next setup show it at once, without the spinner.
			Observers.userDefaults.myReferralCode = info.code;
			heroView.codeLabel.text = code;
			heroView.copyButton.isEnabled = code.Length > 0;
			// The hero is hidden only when setup had no cached code; it fades in from zero alpha.
			if ( heroView.isHidden )
			{
				heroView.alpha = 0;
				heroView.isHidden = false;
				ViewAnimation.animate( 0.3, () => heroView.alpha = 1 );
			}
			tableView.reloadData();

			if ( wasEmpty )
				ViewAnimation.animate( 0.3, () => footerView.alpha = 1);
		}
		
		private void onCopyTapped()
		{
			// Copy and share do nothing until a non-empty code exists.
			if ( code.Length == 0 )
				return;
     
			Pasteboard.general.@string = code;
			showToast("Code copied to clipboard".localized);
		}

		private void onShareTapped()
		{
			if ( code.Length == 0 )
				return;
			
			ShareSheet.present(new ReferralShareItemSource(code).fill);
		}

		public void showToast(string message, bool isWarning = false)
		{
			// Cancelling the earlier hide keeps its timer from hiding this newer message early.
			toastHideWorkItem?.cancel();
			toastLabel.text = message;
			
			toastIcon.image = ImageDaltalia.daltalia(isWarning ? "exclamationmark.triangle.fill" : "checkmark.circle.fill");
			toastIcon.tintColor = isWarning ? ColorAcheron.rgb(0xFF9500) : Theme.checkmarkTint;
			
			// A hidden toast is first placed 6 units low, then animated to rest over 0.2s; an
			// already visible one just updates over 0.15s. Either way it hides 1.6s later with a
			// 0.22s fade and drop.
			var dropDown = toastView.alpha < 0.01;
			if ( dropDown )
				layoutToast( Units.s(6) );
			
			ViewAnimation.animate( dropDown ? 0.2 : 0.15, () =>
			{
				toastView.alpha = 1;
				layoutToast(0);
			});

			var item = new DispatchWorkItem(() => ViewAnimation.animate( 0.22, () =>
			{
				toastView.alpha = 0;
				layoutToast( Units.s(6) );
			}));
			toastHideWorkItem = item;
			DispatchQueue.main.asyncAfter(1.6, item);
		}

		private void layoutToast(double drop)
		{
			// Width is the view width minus 16 per side, capped at 340. Text width subtracts 52:
			// 14 inset, 18 icon, 10 gap and 10 right. At unit scale a 400-wide view gives 340 and
			// 288. Height is at least 44, otherwise text height plus 20.
			var width = Math.Min( view.width - Units.s(32), Units.s(340) );
			var textWidth = width - Units.s(52);
			var textHeight = toastLabel.textHeight(textWidth);
			var height = Math.Max( Units.s(44), textHeight + Units.s(20) );
			toastView.topLeft( (view.width - width) / 2, view.height - safeAreaInsets.bottom - height - Units.s(18) + drop, width, height );

			toastIcon.left(Units.s(14), 0, Units.s(18), Units.s(18));
			toastLabel.left(toastIcon.trailingEdge + Units.s(10), 0, textWidth, textHeight );
		}

		/// <summary>
		/// Null or unparseable ISO input yields null, which drops the "Joined" part of the
		/// subtitle.
		/// </summary>
		private static string? formatJoinDate(string? iso)
			=> iso is not null && Date.fromISOFormatted(iso) is { } date
			? date.format(DateTemplate.bestPattern("yMMMd"))
			: null;

		/// <summary>
		/// Section 0 carries only the hero header, sections 1 through rows.Count hold rows, and the
		/// final section carries only the footer. Before loading there are 2 sections; after
		/// loading there are 3, with friends in section 1.
		/// </summary>
		public override int numberOfSections(AETableView tableView) => rows.Count + 2;

		public override int numberOfRows(AETableView tableView, int section) => this.section(section).Count;

		/// <summary>
		/// Section 1 is the friends section once info has loaded.
		/// </summary>
		public override string? titleForHeader(AETableView tableView, int section) => section switch
		{
			1 => "Friends Joined".localized,
			_ => null
		};

		public override UIElement? cell(AETableView tableView, IndexPath indexPath)
		{
			var row = section(indexPath.section)[indexPath.row];

			// Only Referral rows with an entry get a friend cell; EmptyState falls through to the
			// empty-message cell.
			if (row is Row.Referral {entry: { } entry})
			{
				var cell = tableView.dequeue<ReferralFriendCell>("friend", () => new ReferralFriendCell());
				var joined = formatJoinDate(entry.createdAt);
				// Non-null parts are joined with " · ": both give "Joined <date> · Free reset
				// earned", and neither gives an empty subtitle.
				cell.load( 
					entry.name, 
					string.Join(" · ", new[] { joined is not null ? $"{"Joined".localized} {joined}" : null, entry.resetEarned ? "Free reset earned".localized : null }.OfType<string>())
				);
				return cell;
			}
			
			var emptyCell = tableView.dequeue<ReferralEmptyCell>("empty", () => new ReferralEmptyCell());
			emptyCell.load( "No friends invited yet. Share your code!".localized );
			return emptyCell;
		}

		public override bool canSelectRow(AETableView tableView, IndexPath indexPath) => false;

		public override double heightForRow(AETableView tableView, IndexPath indexPath)
		{
			// Friend rows are taller (66) than the empty-state row (50).
			if ( section(indexPath.section)[indexPath.row] is Row.Referral )
				return Units.s(66);
			return Units.s(50);
		}
		
		public override UIElement? viewForHeader(AETableView tableView, int section) => section switch
		{
			0 => heroView,
			_ => null
		};

		public override double heightForHeader(AETableView tableView, int section) => section switch
		{
			0 => heroView.height(tableView.width),
			_ => -1
		};
		
		/// <summary>
		/// The footer attaches to section rows.Count + 1, so it moves from section 1 to section 2
		/// once info loads.
		/// </summary>
		public override UIElement? viewForFooter(AETableView tableView, int section) => section switch
		{
			var rowCount when rowCount == rows.Count + 1  => footerView,
			_ => null
		};

		public override double heightForFooter(AETableView tableView, int section) => section switch
		{
			var rowCount when rowCount == rows.Count + 1 => footerView.height(tableView.width),
			_ => -1
		};

		/// <summary>
		/// Maps a table section to its rows; section 0 and sections past rows.Count are empty and
		/// exist only for the header or footer.
		/// </summary>
		private List<Row> section(int index) => index == 0 ? [] : index <= rows.Count ? rows[index - 1] : [];
    }
}
