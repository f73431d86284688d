/*
 * A settings screen for how a phone call's context is sent: whether it is compacted, and the token
 * target that triggers compaction. It starts from the summary it is constructed with and fetches a
 * fresh one from DaltaliaAPI each time it appears. The switch and the target menu both call save,
 * which sends the full compaction setting and takes the server's reply as the new summary. After
 * every successful fetch or save, the held summary is reported through onChange and the table
 * reloads, so each cell rebuilds from that one object.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	/// <summary>
	/// Sets how a phone call's context is sent to the model: a summary wherever it fits, or
	/// everything given as the assistant knew it, however many credits a minute that comes to.
	/// </summary>
	public sealed class ContextCompactionViewController : SettingsTableViewController
	{
		/// <summary>
		/// Replaced as a whole by each successful fetch or save and read again by every cell on
		/// each reload, so it must be non-null from construction on.
		/// </summary>
		private CallContextSummary context;

		/// <summary>The targets compaction can choose from: every availability with an upper bound.</summary>
		private List<CallContextSummary.Tier> targets => this.context.tiers.Where (tier => tier.upTo != null).ToList ();

		/// <summary>Called with the settings whenever they are refreshed.</summary>
		public Action<CallContextSummary> onChange;

		#region General

		/// <summary>A new instance of the controller with the settings loaded.</summary>
		public ContextCompactionViewController (CallContextSummary context) : base (true)
		{
			this.context = context;
		}

		/// <summary>
		/// Callers pass only the value that changed, and the other is filled from the current
		/// setting: turning compaction off with a target of 8000 sends (false, 8000).
		/// </summary>
		async void save (bool? on = null, double? target = null)
		{
			CallContextSummary.Compaction compaction = this.context.compaction;

			// Without a compaction setting there is nothing to complete the request from, so
			// nothing is sent; the switch and the target button are disabled in this case too.
			if (compaction == null)
				return;

			try
			{
				// The cast to int drops any fraction of the target.
				this.context = await DaltaliaAPI.setContextCompaction (on ?? compaction.on, (int)(target ?? compaction.target));
				this.onChange?.Invoke (this.context);
			}
			catch (Exception)
			{
				// On failure the held summary stays as it was.
				new Alert (null, "This setting couldn’t be saved. Please try again.".localized, Alert.Style.actionSheet).addAction ("OK".localized, Alert.ActionStyle.@default).present (this);
			}

			// The reload runs after success and after failure, so a switch the user flipped goes
			// back to the stored value when saving failed.
			this.tableView.reloadData ();
		}

		/// <summary>A token count the way the rest of the bar shows one.</summary>
		private static string tokens (double value)
		{
			return NumberFormatter.compact (value, Daltalia.appLocale);
		}

		/// <summary>On when Mitra compacts a call's context.</summary>
		private bool compacting => this.context.compaction?.on == true;

		/// <summary>What sits under a section, or none where the section is self-explanatory.</summary>
		private string note (int section)
		{
			switch (section)
			{
				case 0:
					return "Context is counted in tokens, the small pieces of text an AI model reads. In English, 1,000 tokens is about 750 words.".localized;
				case 2:
					string explanation = "Calls carry an AI summary of your memories and diary in place of all of them, plus anything newer as it is. Each compaction is charged like other AI work.".localized;

					// The part about compacting again is added only while compaction is on.
					return compacting ? explanation + " " + "Mitra compacts again whenever a call goes over the target. Off, calls carry everything.".localized : explanation;
				default:
					return null;
			}
		}

		/// <summary>The menu the target chooses from, one entry per availability.</summary>
		private Menu targetMenu ()
		{
			Menu menu = new Menu ();

			foreach (CallContextSummary.Tier tier in this.targets)
			{
				// targets keeps only tiers with a bound, so this only unwraps the value.
				double upTo = tier.upTo.GetValueOrDefault ();
				menu.add (StringAcheron.format ("Up to %@".localized, tokens (upTo)), () =>
				{
					// Choosing the target already in use sends nothing; the glyph marks that entry
					// in the menu.
					if (upTo != this.context.compaction?.target)
						this.save (target: upTo);
				}, upTo == this.context.compaction?.target ? "\uE73E" : null);
			}

			return menu;
		}
		#endregion

		#region UIViewController

		/// <inheritdoc/>
		public override void setupSubviews ()
		{
			base.setupSubviews ();

			this.title = "Call Rate".localized;
			this.tableView.separatorColor = Theme.separator;
		}

		/// <inheritdoc/>
		public override void colorSubviews ()
		{
			base.colorSubviews ();

			this.view.backgroundColor = Theme.backMain;
			this.tableView.separatorColor = Theme.separator;
			this.tableView.reloadData ();
		}

		/// <inheritdoc/>
		public async override void viewWillAppear (bool animated)
		{
			base.viewWillAppear (animated);

			try
			{
				// On failure the screen keeps its current summary and neither calls onChange nor
				// reloads.
				this.context = await DaltaliaAPI.fetchCallContext ();
			}
			catch (Exception)
			{
				return;
			}

			this.onChange?.Invoke (this.context);
			this.tableView.reloadData ();
		}
		#endregion

		#region AETableViewControllerSource

		/// <inheritdoc/>
		public override int numberOfSections (AETableView tableView)
		{
			return 3;
		}

		/// <inheritdoc/>
		public override int numberOfRows (AETableView tableView, int section)
		{
			// The target row is shown only while compaction is on.
			if (section == 2 && this.compacting)
				return 2;

			return 1;
		}

		/// <inheritdoc/>
		public override string titleForHeader (AETableView tableView, int section)
		{
			switch (section)
			{
				case 1:
					return "Credits a minute, by tokens".localized;
				default:
					return null;
			}
		}

		/// <inheritdoc/>
		public override UIElement cell (AETableView tableView, IndexPath indexPath)
		{
			switch (indexPath.section)
			{
				case 0:
					CallContextCell usage = tableView.dequeue<CallContextCell> ("callContext", () => new CallContextCell ());
					usage.load (this.context);

					return usage;
				case 1:
					TierTableCell tiers = tableView.dequeue<TierTableCell> ("tiers", () => new TierTableCell ());
					tiers.load (this.context.tiers);

					return tiers;
				case 2:
					if (indexPath.row == 0)
					{
						IntroductionSwitchCell compaction = tableView.dequeue<IntroductionSwitchCell> ("switch", () => new IntroductionSwitchCell ());
						compaction.load ("Compact context".localized, this.context.compaction?.on == true);
						compaction.toggle.isEnabled = this.context.compaction != null;
						compaction.onToggled = on => this.save (on: on);

						return compaction;
					}
					// Row 1 of this section, the target row, continues to the code below.
					break;
			}

			TargetCell target = tableView.dequeue<TargetCell> ("target", () => new TargetCell ());
			// If the stored target matches no tier bound, selected is null and the button shows
			// only its arrow.
			CallContextSummary.Tier selected = this.targets.FirstOrDefault (tier => tier.upTo == this.context.compaction?.target);
			target.load (selected?.upTo != null ? StringAcheron.format ("Up to %@".localized, tokens (selected.upTo.Value)) : null, () =>
			{
				this.targetMenu ().present (target.button);
			});
			target.button.isEnabled = this.context.compaction != null;

			return target;
		}

		/// <inheritdoc/>
		public override bool canSelectRow (AETableView tableView, IndexPath indexPath)
		{
			return false;
		}

		/// <inheritdoc/>
		public override double heightForRow (AETableView tableView, IndexPath indexPath)
		{
			switch (indexPath.section)
			{
				case 0:
					return CallContextCell.height;
				case 1:
					// Must stay in step with the row layout in TierTableCell.
					return TierTableCell.height (this.context.tiers.Count);
				case 2:
					return indexPath.row == 0 ? Units.s (48) : Units.s (42);
			}

			return Units.s (42);
		}

		/// <inheritdoc/>
		public override UIElement viewForFooter (AETableView tableView, int section)
		{
			string text = this.note (section);

			return text != null ? new SettingsSectionFooterView (text, tableView) : null;
		}

		/// <inheritdoc/>
		public override double heightForFooter (AETableView tableView, int section)
		{
			string text = this.note (section);

			// Returns -1 when the section has no note.
			return text != null ? SettingsSectionFooterView.height (text, tableView) : -1;
		}
		#endregion
	}
}
