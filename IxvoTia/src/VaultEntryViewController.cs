/*
 * An editing screen for a single vault entry (a login, a card, or a secure note) laid out as a
 * table whose rows depend on the entry's kind. Edits go into a draft copy of the entry and a few
 * loose strings: the name, the website text and the expiry text. setValue and setExtra write those
 * and call refreshSave, which enables Save through canSave. canSave compares the draft with the
 * existing item and checks whether the priority changed. onSave normalizes the draft, then either
 * writes only ranks or creates or updates the item through DaltaliaAPI, writes ranks, fires
 * onSaved and closes. Priority is the entry's place among other items that compete with it for the
 * same site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia {
	// One vault entry, opened: a login, a card or a secure note, editable on the spot.
	public class VaultEntryViewController : SettingsTableViewController {
		enum Field { name, website, username, secret, extra, addField, note, cardholderName, cardNumber, expiry, securityCode }

		enum Section { fields, priority, delete }

		/// <summary>
		/// Invoked after a successful save, after a rank-only save, and after the delete action
		/// returns.
		/// </summary>
		public Action onSaved;
		/// <summary>
		/// Fired at most once, because it is cleared after the call, when the screen leaves by pop
		/// or dismissal.
		/// </summary>
		public Action onClose;

		/// <summary>
		/// Null for a new entry; it decides whether Delete is shown and whether there is anything
		/// to compare edits against.
		/// </summary>
		readonly VaultItem existing;
		/// <summary>
		/// When set, a login may be saved unchanged; if the site changes, the save goes to a
		/// separate item instead of overwriting this one.
		/// </summary>
		readonly bool keepsSiteName;
		string draftName;
		/// <summary>
		/// draft.fields is always replaced with a new list, never mutated in place, so comparisons
		/// against existing.entry keep seeing the stored fields.
		/// </summary>
		readonly VaultEntry draft;
		string draftWebsite;
		string draftExpiry;  // MM/YY
		/// <summary>
		/// One flag shared by every sensitive row, so revealing one field reveals them all.
		/// </summary>
		bool revealed;
		bool saving;
		/// <summary>
		/// Index into draft.fields of a field to focus the next time its cell is built.
		/// </summary>
		int? focusExtra;

		// The other vault items, excluding this one, that may compete with it for the same site.
		readonly List<VaultItem> others;
		/// <summary>
		/// Null until the user picks a priority; 0 is Primary.
		/// </summary>
		int? draftPosition;

		// The name the entry was saved under, set only by a successful save.
		public string savedName { get; private set; }

		public override void viewDidDisappear (bool animated)
		{
			base.viewDidDisappear (animated);
			// Returning here when another controller only covers this one keeps onClose for the
			// real exit.
			if (!isMovingFromParent && !isBeingDismissed && navigationController?.isBeingDismissed != true) return;
			onClose?.Invoke (); onClose = null;
		}

		bool isLogin { get => draft.kind == VaultEntryKind.login; }

		/// <summary>
		/// A login needs a website that parses to an origin, and with keepsSiteName that alone is
		/// enough. A card needs a non-blank name. Everything else also needs an actual change in
		/// content or priority.
		/// </summary>
		bool canSave {
			get {
				if (saving || !draft.isValid) return false;
				switch (draft.kind) {
				case VaultEntryKind.login:
					if (origin (draftWebsite) == null) return false;
					if (keepsSiteName) return true;
					break;
				case VaultEntryKind.creditCard:
					if (draftName.Trim ().Length == 0) return false;
					break;
				}
				return contentChanged || positionChanged;
			}
		}

		/// <summary>
		/// The website is compared through origin() because draft.origin is only updated during
		/// save. Other kinds compare typed() fields, so whitespace-only edits to custom fields do
		/// not count as changes.
		/// </summary>
		bool contentChanged {
			get {
				var item = existing;
				if (item == null) return true;
				var trimmedName = draftName.Trim ();
				return draft.kind switch {
					VaultEntryKind.login => draft != item.entry || origin (draftWebsite) != item.entry.origin,
					VaultEntryKind.creditCard => trimmedName != item.name || draft != item.entry,
					_ => trimmedName != item.name || !sameFields (typed (draft), typed (item.entry)) || draft.note != item.entry.note
				};
			}
		}

		/// <summary>
		/// Builds a candidate from the draft as it would be saved, using the origin of the typed
		/// website or "" when there is none. It keeps the others that candidate competes with, in
		/// ranked order, and is recomputed on every access.
		/// </summary>
		List<VaultItem> rivals {
			get {
				var site = origin (draftWebsite) ?? "";
				var entry = isLogin ? draft with { origin = site } : draft;
				var candidate = new VaultItem (existing?.id ?? "", draftName, entry, null, null, null);
				return VaultItem.ranked (others.Where (candidate.competes));
			}
		}

		/// <summary>
		/// A new item, or one whose top rival no longer competes with its stored version (for
		/// example after the website changed), goes last. Otherwise the stored item is ranked among
		/// the rivals: with rivals a and b and the item ranked between them, this gives 1.
		/// </summary>
		int savedPosition {
			get {
				var current = rivals;
				var item = existing;
				if (item == null || current.Count > 0 && !current [0].competes (item)) return current.Count;
				var index = VaultItem.ranked ([.. current, item]).FindIndex (member => member.id == item.id);
				return index >= 0 ? index : current.Count;
			}
		}

		/// <summary>
		/// Clamped so a stale choice stays in range: a chosen 2 with only one rival left becomes 1.
		/// </summary>
		int position { get => Math.Min (draftPosition ?? savedPosition, rivals.Count); }

		/// <summary>
		/// Only an explicit pick that differs from the stored place counts as a change.
		/// </summary>
		bool positionChanged { get => draftPosition.HasValue && position != savedPosition; }

		bool showsPriority { get => rivals.Count > 0; }

		/// <summary>
		/// Positions past 2 have no title and yield null.
		/// </summary>
		public static string priorityTitle (int position) => position switch {
			0 => "Primary".localized,
			1 => "Secondary".localized,
			2 => "Tertiary".localized,
			_ => null
		};

		// Writes ranks 1... in order, with the item placed at the chosen position among its rivals,
		// skipping any member whose stored rank already matches.
		async Task writeRanks (string id, List<VaultItem> rivals, int position)
		{
			// With rivals [a, b], position 1 and id x, the order is [a, x, b] and the ranks become
			// a=1, x=2, b=3.
			var order = rivals.Select (rival => rival.id).ToList ();
			order.Insert (Math.Min (position, order.Count), id);
			for (var index = 0; index < order.Count; index++) {
				var member = order [index];
				// A freshly created id matches neither existing nor any rival, so its rank is
				// always written.
				var item = member == existing?.id ? existing : rivals.FirstOrDefault (rival => rival.id == member);
				if (item?.rank == index + 1) continue;
				// Writes run one at a time; a failure stops the rest and propagates to the caller.
				await DaltaliaAPI.setVaultRank (member, index + 1);
			}
		}

		void choosePriority ()
		{
			var alert = new Alert ("Priority".localized, null, Alert.Style.actionSheet);
			// Offers one choice per possible place, capped at three: one rival gives Primary and
			// Secondary.
			for (var index = 0; index < Math.Min (rivals.Count + 1, 3); index++) {
				var label = priorityTitle (index);
				if (label == null) continue;
				// Copied because the for-loop variable is shared across iterations and each
				// closure would otherwise see its final value.
				var chosen = index;
				alert.addAction (label, Alert.ActionStyle.@default, () => {
					draftPosition = chosen;
					tableView.reloadData (); refreshSave ();
				});
			}
			alert.addAction ("Cancel".localized, Alert.ActionStyle.cancel, null).present (this);
		}

		/// <summary>
		/// Order-sensitive: the same fields in a different order count as different.
		/// </summary>
		static bool sameFields (VaultEntry a, VaultEntry b) => a.fields.SequenceEqual (b.fields);

		// The entry as it is saved: blank custom values dropped, the rest trimmed.
		static VaultEntry typed (VaultEntry entry) => entry with {
			fields = entry.fields.Where (field => field.value.Trim ().Length > 0).Select (field => field with { value = field.value.Trim () }).ToList ()
		};

		// The form's rows for this kind of entry.
		Field[] fields {
			// Logins have no Name row because their name is derived from the site during save.
			get => draft.kind switch {
				VaultEntryKind.login => [Field.website, Field.username, Field.secret, .. extraRows],
				VaultEntryKind.creditCard => [Field.name, Field.cardholderName, Field.cardNumber, Field.expiry, Field.securityCode],
				VaultEntryKind.secureNote => [Field.name, Field.note, .. extraRows],
				_ => [Field.name, .. extraRows]
			};
		}

		// One row per custom field, then "Add field" while there is room for another.
		Field[] extraRows {
			get {
				// Custom field rows are contiguous, which extraIndex relies on.
				var rows = draft.fields.Select (_ => Field.extra).ToList ();
				if (draft.fields.Count < maxFields) rows.Add (Field.addField);
				return rows.ToArray ();
			}
		}

		/// <summary>
		/// Subtracts the row of the first custom field; on a login, row 3 is custom field 0. Only
		/// meaningful for extra rows.
		/// </summary>
		int extraIndex (int row) => row - Array.IndexOf (fields, Field.extra);

		/// <summary>
		/// Eight custom fields on top of the kind's template fields.
		/// </summary>
		int maxFields { get => 8 + draft.kind.templateKeys.Count; }

		// Only fields the user added can be removed; template fields carry a key.
		int? removableField (IndexPath indexPath)
		{
			// Form rows exist only in section 0.
			if (indexPath.section != 0 || fields [indexPath.row] != Field.extra) return null;
			var index = extraIndex (indexPath.row);
			// A field with a key came from the template and stays.
			if (draft.fields [index].key != null) return null;
			return index;
		}

		// Groups of four digits, at most 19 digits.
		public static string formattedCardNumber (string text)
		{
			var digits = new string (text.Where (char.IsAsciiDigit).Take (19).ToArray ());
			// Six digits "123456" make (6+3)/4 = 2 groups, giving "1234 56".
			return string.Join (" ", Enumerable.Range (0, (digits.Length + 3) / 4).Select (index => digits.Substring (index * 4, Math.Min (4, digits.Length - index * 4))));
		}

		// 123-45-6789, at most nine digits.
		public static string formattedSSN (string text)
		{
			var digits = new string (text.Where (char.IsAsciiDigit).Take (9).ToArray ());
			// "12345" becomes "123-45" and "1234567" becomes "123-45-67".
			if (digits.Length <= 3) return digits;
			if (digits.Length > 5) return $"{digits.Substring (0, 3)}-{digits.Substring (3, 2)}-{digits.Substring (5)}";
			return digits.Substring (0, 3) + "-" + digits.Substring (3);
		}

		// MM/YY; a single leading digit above 1 is taken as a month and padded.
		public static string formattedExpiry (string text)
		{
			var digits = new string (text.Where (char.IsAsciiDigit).Take (4).ToArray ());
			// "5" becomes "05", while "1" stays as typed because it may start 10 to 12.
			if (digits.Length == 1 && digits [0] > '1') digits = "0" + digits;
			if (digits.Length <= 2) return digits;
			// "0527" becomes "05/27" and "123" becomes "12/3".
			return digits.Substring (0, 2) + "/" + digits.Substring (2);
		}

		// The distinguishing part of a site's host: "www" dropped, and a two-letter country suffix
		// after a short second level (co.uk, com.au) skipped over.
		public static string name (string origin)
		{
			// Text that is not an absolute URI is returned as given.
			if (!Uri.TryCreate (origin, UriKind.Absolute, out var uri) || uri.Host.Length == 0) return origin;
			var parts = uri.Host.ToLowerInvariant ().Split ('.', StringSplitOptions.RemoveEmptyEntries).ToList ();
			if (parts.FirstOrDefault () == "www") parts.RemoveAt (0);
			if (parts.Count < 2) return parts.FirstOrDefault () ?? uri.Host;
			var last = parts [parts.Count - 1];
			var secondLast = parts [parts.Count - 2];
			if (parts.Count >= 3 && last.Length == 2 && secondLast.Length <= 3) return parts [parts.Count - 3];
			return secondLast;
		}

		// The canonical origin for what was typed in the Website row, or null if it names no host.
		public static string origin (string websiteText)
		{
			var text = websiteText.Trim ().ToLowerInvariant ();
			if (text.Length == 0) return null;
			if (!Uri.TryCreate (text.Contains ("://") ? text.Replace ("http://", "https://") : "https://" + text, UriKind.Absolute, out var uri) || !uri.Host.Contains ('.')) return null;
			return VaultSites.canonicalOrigin (uri);
		}

		readonly SpinnerView savingSpinner = new SpinnerView (SpinnerView.Size.small);

		/// <summary>
		/// Copies the entry, drops this item from others by id, and sets up the template and
		/// requested fields before any row is built.
		/// </summary>
		public VaultEntryViewController (VaultItem item, VaultEntryKind kind = VaultEntryKind.login, bool keepsSiteName = false, List<string> asking = null, List<VaultItem> others = null) : base (true)
		{
			this.existing = item;
			this.keepsSiteName = keepsSiteName;
			this.others = (others ?? new List<VaultItem> ()).Where (other => other.id != item?.id).ToList ();
			draftName = item?.name ?? "";
			draft = item?.entry != null ? item.entry with { } : new VaultEntry ("", "", "", "", null, null, kind);
			var template = draft.kind.templateKeys;
			if (template.Count > 0) {
				var saved = draft.fields;
				// Template fields come first in template order, filled from saved values or
				// created empty; all other saved fields follow.
				draft.fields = template.Select (key => saved.FirstOrDefault (field => field.key == key) ?? new VaultField ("", "", key)).Concat (saved.Where (field => field.key == null || !template.Contains (field.key))).ToList ();
			}
			// Each requested label adds an empty custom field unless a field with that label
			// already exists (ignoring case) or the limit is reached.
			foreach (var label in asking ?? new List<string> ())
				if (draft.fields.Count < maxFields && !draft.fields.Any (field => field.label.ToLowerInvariant () == label.ToLowerInvariant ())) draft.fields = draft.fields.Concat (new [] { new VaultField (label, "", null) }).ToList ();
			draftWebsite = (item?.entry.origin ?? "").Replace ("https://", "");
			// The month is padded and the year shortened to two digits: month "3" and year "2027"
			// give "0327", then "03/27".
			draftExpiry = item != null ? VaultEntryViewController.formattedExpiry ((item.entry.expiryMonth.Length == 1 ? "0" : "") + item.entry.expiryMonth + item.entry.expiryYear.Substring (Math.Max (0, item.entry.expiryYear.Length - 2))) : "";
		}

		/// <summary>
		/// Created on first use so refreshSave and the navigation item share one button.
		/// </summary>
		BarButtonItem saveItem { get => _saveItem ?? (_saveItem = new BarButtonItem ("Save".localized, null, null, BarButtonItem.Style.done, onSave)); }
		BarButtonItem _saveItem;

		public override void setupSubviews ()
		{
			base.setupSubviews ();
			title = draft.kind.title;
			tableView.Background = null;
			tableView.rowHeight = Units.s (48);
			tableView.separatorColor = Theme.separator;
			savingSpinner.isHidden = true; view.addSubview (savingSpinner);
			refreshSave ();
		}

		public override void colorSubviews ()
		{
			base.colorSubviews ();
			savingSpinner.color = Theme.textSubtle;
		}

		public override void layoutSubviews ()
		{
			base.layoutSubviews ();
			savingSpinner.topRight (-Units.s (20), safeAreaInsets.top + Units.s (10), Units.s (20), Units.s (20));
			// Brought to the front on every layout so the table never covers the spinner.
			view.bringSubviewToFront (savingSpinner);
		}

		// Save is disabled while the form cannot be sent yet, and replaced by a spinner while a save is
		// in flight -- so a second tap cannot go out while the one before it is still answering.
		void refreshSave ()
		{
			navigationItem.rightBarButtonItem = saving ? null : saveItem;
			savingSpinner.isHidden = !saving;
			if (saving) savingSpinner.startAnimating (); else savingSpinner.stopAnimating ();
			// The table is locked while saving so the draft cannot change under the request.
			tableView.isUserInteractionEnabled = !saving;
			saveItem.isEnabled = canSave;
		}

		async void onSave ()
		{
			var itemName = draftName.Trim ();
			// Kinds other than login and card fall back to the kind's title as the name.
			if (itemName.Length == 0 && draft.kind != VaultEntryKind.login && draft.kind != VaultEntryKind.creditCard) itemName = draft.kind.title;
			if (draft.kind == VaultEntryKind.creditCard && itemName.Length == 0) {
				new Alert ("Name required".localized, "Give this entry a name so Daltalia can refer to it, like \"Chase\".".localized).addAction ("OK".localized, Alert.ActionStyle.@default, null).present (this);
				return;
			}
			// The draft is normalized here, before canSave is rechecked, so the change check sees
			// the origin and trimmed username as they will be stored.
			if (isLogin) {
				var site = origin (draftWebsite);
				if (site == null) {
					new Alert ("Website".localized, "Enter the site this login is for, like \"github.com\".".localized).addAction ("OK".localized, Alert.ActionStyle.@default, null).present (this);
					return;
				}
				draft.origin = site;
				draft.username = draft.username.Trim ();
				itemName = name (site);
			} else if (draft.kind == VaultEntryKind.creditCard) {
				draft.cardNumber = draft.normalizedCardNumber;
			}
			// Still required after the alerts, because nothing may have changed.
			if (!canSave) return;
			(List<VaultItem> rivals, int position)? ranks = positionChanged ? (rivals, position) : null;

			// Only the rank changed: write the ranks and nothing else.
			var item = existing;
			// The rank-only path sends no entry update.
			if (item != null && !contentChanged && ranks.HasValue) {
				saving = true; refreshSave ();
				try {
					await writeRanks (item.id, ranks.Value.rivals, ranks.Value.position);
					onSaved?.Invoke ();
					close ();
				} catch {
					failSave ();
				}
				return;
			}

			// Blank custom fields are dropped and values trimmed for the request only; the draft
			// keeps them.
			var entry = typed (draft);
			var id = existing?.id;
			saving = true; refreshSave ();
			try {
				if (isLogin) {
					// The resolved origin may differ from the typed one, so naming and the
					// same-site check use it.
					entry.origin = await VaultSites.resolvedOrigin (entry.origin);
					var kept = existing;
					if (keepsSiteName && kept != null && VaultSites.sameSite (entry.origin, kept.entry.origin)) {
						itemName = kept.name;
					} else {
						// A keepsSiteName login moved to another site saves as a new item rather
						// than overwriting the kept one.
						if (keepsSiteName) id = null;
						itemName = name (entry.origin);
						// Sign-in origins are cleared when the site differs from the stored one.
						if (entry.origin != existing?.entry.origin) entry.signInOrigins = new List<string> ();
					}
					// Kept in the draft so a retry after failure starts from the resolved origin.
					draft.origin = entry.origin;
				}
				// A fresh login may land on a row that already exists without an entry; that row is filled in.
				VaultRow row = null;
				// Only new logins look up an existing row under the same name; a row without an
				// entry is updated instead of creating a duplicate.
				if (id == null && isLogin) row = await DaltaliaAPI.fetchVaultRow (itemName);
				var emptyId = row != null && row.entry == null ? row.id : null;
				var target = id ?? emptyId;
				string savedId;
				if (target != null) {
					await DaltaliaAPI.updateVaultItem (target, itemName, entry);
					savedId = target;
				} else {
					savedId = await DaltaliaAPI.createVaultItem (itemName, entry);
				}
				if (ranks.HasValue) {
					// A rank failure here is swallowed because the item itself is already saved.
					try { await writeRanks (savedId, ranks.Value.rivals, ranks.Value.position); } catch { }
				}
				savedName = itemName;
				onSaved?.Invoke ();
				// Not awaited; closing does not wait for it.
				if (isLogin) DaltaliaAPI.settleVaultCards (itemName, entry, null);
				close ();
			} catch {
				failSave ();
			}
		}

		void close ()
		{
			var navigation = navigationController;
			// Pops when pushed onto a stack this screen does not start; otherwise dismisses.
			if (navigation != null && navigation.viewControllers.FirstOrDefault () != this) {
				navigation.popViewController (true);
				return;
			}
			dismiss (true, null);
		}

		void failSave ()
		{
			// The draft is kept, so the user can tap Save again.
			saving = false;
			refreshSave ();
			new Alert ("Unavailable".localized).addAction ("OK".localized, Alert.ActionStyle.@default, null).present (this);
		}

		static string placeholder (Field row) => row switch {
			Field.name => "Name".localized,
			Field.website => "Website".localized,
			Field.username => "Username".localized,
			Field.secret => "Password".localized,
			Field.extra => "",
			Field.addField => "Add field".localized,
			Field.note => "Note".localized,
			Field.cardholderName => "Cardholder name".localized,
			Field.cardNumber => "Card number".localized,
			Field.expiry => "Expiry (MM/YY)".localized,
			_ => "Security code (CVV)".localized
		};

		/// <summary>
		/// The card number is stored as bare digits but shown grouped.
		/// </summary>
		string value (Field row) => row switch {
			Field.name => draftName,
			Field.website => draftWebsite,
			Field.username => draft.username,
			Field.secret => draft.secret,
			Field.extra or Field.addField => "",
			Field.note => draft.note,
			Field.cardholderName => draft.cardholderName,
			Field.cardNumber => formattedCardNumber (draft.cardNumber),
			Field.expiry => draftExpiry,
			_ => draft.securityCode
		};

		/// <summary>
		/// Passed to the cell to reformat text as it is typed.
		/// </summary>
		static Func<string, string> format (Field row) => row switch {
			Field.cardNumber => VaultEntryViewController.formattedCardNumber,
			Field.expiry => VaultEntryViewController.formattedExpiry,
			_ => null
		};

		// A blank field is never marked invalid.
		bool isInvalid (Field row)
		{
			if (value (row).Length == 0) return false;
			return row switch {
				Field.cardNumber => !draft.cardNumberIsValid,
				Field.expiry => !draft.expiryIsValid,
				Field.securityCode => !draft.securityCodeIsValid,
				_ => false
			};
		}

		/// <summary>
		/// Every keystroke refreshes Save but not the table; section changes are handled when
		/// editing ends.
		/// </summary>
		void setValue (Field row, string text)
		{
			switch (row) {
			case Field.name: draftName = text; break;
			case Field.website: draftWebsite = text; break;
			case Field.username: draft.username = text; break;
			case Field.secret: draft.secret = text; break;
			case Field.note: draft.note = text; break;
			case Field.cardholderName: draft.cardholderName = text; break;
			case Field.cardNumber: draft.cardNumber = new string (text.Where (char.IsAsciiDigit).ToArray ()); break; // stored bare, however it is read
			case Field.expiry: {
					draftExpiry = text;
					// "05/27" gives month "05" and year "2027"; a partial "05/2" leaves the year
					// empty until four digits exist.
					var digits = new string (text.Where (char.IsAsciiDigit).ToArray ());
					draft.expiryMonth = digits.Substring (0, Math.Min (2, digits.Length));
					draft.expiryYear = digits.Length == 4 ? "20" + digits.Substring (2) : "";
					break;
					}
			case Field.securityCode: draft.securityCode = text; break;
			}
			refreshSave ();
		}

		// A custom field typed into, by its index in draft.fields.
		void setExtra (int index, string text)
		{
			// A new list, to keep the never-mutate rule for draft.fields.
			draft.fields = draft.fields.Select ((field, i) => i == index ? field with { value = text } : field).ToList ();
			refreshSave ();
		}

		void promptForField ()
		{
			var alert = new Alert ("Add field".localized, isLogin ? "What the sign-in page calls it, like \"Company ID\".".localized : null);
			alert.addTextField (field => {
				field.placeholder = "Field name".localized; field.capitalizesWords = true;
			});
			alert.addAction ("Cancel".localized, Alert.ActionStyle.cancel, null);
			alert.addAction ("Add".localized, Alert.ActionStyle.@default, () => {
				var name = alert.textFields.FirstOrDefault ()?.text.Trim () ?? "";
				if (name.Length == 0) return;
				// Labels are cut to 100 characters. A duplicate label (ignoring case) adds
				// nothing, but focus still moves to the existing field. The count limit is applied
				// by hiding the Add field row.
				var label = name.Substring (0, Math.Min (100, name.Length));
				if (!draft.fields.Any (field => field.displayLabel.ToLowerInvariant () == label.ToLowerInvariant ())) draft.fields = draft.fields.Concat (new [] { new VaultField (label, "", null) }).ToList ();
				focusExtra = draft.fields.FindIndex (field => field.displayLabel.ToLowerInvariant () == label.ToLowerInvariant ());
				tableView.reloadData (); refreshSave ();
			});
			alert.present (this);
		}

		void confirmRemoveField (int index)
		{
			// Checked again because the list may change while the alert is up.
			if (index < 0 || index >= draft.fields.Count) return;
			var alert = new Alert (null, "Are you sure you want to delete \"%@\"?".localized.format (draft.fields [index].label));
			alert.addAction ("Cancel".localized, Alert.ActionStyle.cancel, null);
			alert.addAction ("Delete".localized, Alert.ActionStyle.destructive, () => removeField (index));
			alert.present (this);
		}

		void removeField (int index)
		{
			if (index < 0 || index >= draft.fields.Count) return;
			draft.fields = draft.fields.Where ((_, i) => i != index).ToList ();
			tableView.reloadData (); refreshSave ();
		}

		void confirmDelete ()
		{
			var item = existing;
			if (item == null) return;
			var name = item.displayName.Length == 0 ? "Untitled".localized : item.displayName;
			var alert = new Alert (null, "Are you sure you want to delete \"%@\"?".localized.format (name));
			alert.addAction ("Cancel".localized, Alert.ActionStyle.cancel, null);
			alert.addAction ("Delete".localized, Alert.ActionStyle.destructive, async () => {
				// onSaved and close run whether or not the delete call throws.
				try { await DaltaliaAPI.deleteVaultItem (item.id); } catch { }
				onSaved?.Invoke ();
				close ();
			});
			alert.present (this);
		}

		// The fields, then Priority when rivals exist, then Delete for an existing entry.
		Section[] sections {
			get {
				var priority = showsPriority ? new [] { Section.priority } : Array.Empty<Section> ();
				var delete = existing == null ? Array.Empty<Section> () : new [] { Section.delete };
				return [Section.fields, .. priority, .. delete];
			}
		}

		// The sections as last laid out, so a change in which sections exist can be detected.
		Section[] shownSections = Array.Empty<Section> ();

		/// <summary>
		/// Recording the sections here lets end-of-editing detect when the website changed which
		/// sections exist.
		/// </summary>
		public override int numberOfSections (AETableView tableView) => (shownSections = sections).Length;

		public override int numberOfRows (AETableView tableView, int section) => sections [section] == Section.fields ? fields.Length : 1;

		static string footerNote => "Your vault details are encrypted.".localized;
		static Pen footerPen => new Pen (FontDaltalia.regular (13 * Units.S), Theme.textSubtle);

		public override UIElement viewForFooter (AETableView tableView, int section) => section != 0 ? null : new SettingsSectionFooterView (footerNote, tableView) { label = { pen = footerPen } };

		/// <summary>
		/// The footer height is the wrapped text height at the table width less 32 scaled units,
		/// plus 34 units of padding.
		/// </summary>
		public override double heightForFooter (AETableView tableView, int section) => section != 0 ? 0 : footerPen.size (footerNote, tableView.width - Units.s (32), 0).Height + Units.s (34);

		// Priority, Delete and the "Add field" row are tappable; the text rows are not.
		public override bool canSelectRow (AETableView tableView, IndexPath indexPath) => sections [indexPath.section] != Section.fields || fields [indexPath.row] == Field.addField;

		public override UIElement cell (AETableView tableView, IndexPath indexPath)
		{
			if (sections [indexPath.section] == Section.delete) return tableView.dequeue ("delete", () => new VaultDeleteCell ());
			if (sections [indexPath.section] == Section.priority) {
				var cell = tableView.dequeue ("priority", () => new VaultPriorityCell ());
				cell.load (priorityTitle (position));
				return cell;
			}
			var field = fields [indexPath.row];
			if (field == Field.addField) {
				var cell = tableView.dequeue ("addField", () => new VaultAddFieldCell ());
				return cell;
			}
			if (field == Field.note) {
				var cell = tableView.dequeue ("note", () => new VaultNoteCell ());
				cell.load (placeholder (field), draft.note);
				cell.onChanged = text => setValue (field, text);
				return cell;
			}
			if (field == Field.extra) {
				var index = extraIndex (indexPath.row);
				var extra = draft.fields [index];
				var label = extra.displayLabel;
				// All custom fields share one reuse identifier; each load resets label, value and
				// callbacks.
				var extraCell = tableView.dequeue ($"fieldextra", () => new VaultFieldCell ());
				// A template field keyed "ssn" gets live formatting and is flagged unless it holds
				// exactly nine digits; an empty value is never flagged.
				var ssn = extra.key == "ssn";
				extraCell.load (label, extra.value, extra.isSensitive && !revealed, extra.isSensitive, extra.keyboardType, ssn ? formattedSSN : null, invalid: ssn && extra.value.Length > 0 ? extra.value.Count (char.IsAsciiDigit) != 9 : false, capitalizesWords: extra.capitalizesWords);
				extraCell.onChanged = text => setExtra (index, text);
				extraCell.onEndEditing = ssn ? () => {
					// The index is rechecked because the field may have been removed before
					// editing ended.
					if (index < draft.fields.Count) extraCell.showInvalid (draft.fields [index].value.Length > 0 ? draft.fields [index].value.Count (char.IsAsciiDigit) != 9 : false);
				} : null;
				extraCell.onToggleReveal = () => { revealed = !revealed; tableView.reloadData (); };
				// A field just added through "Add field" takes the keyboard once its cell exists.
				if (focusExtra == index) {
					// Cleared first so later reloads do not focus it again.
					focusExtra = null;
					// Deferred so the cell is in the table before it takes the keyboard.
					DispatchQueue.main.async (() => extraCell.beginEditing ());
				}
				return extraCell;
			}
			// Secret, card number and security code are masked until revealed.
			var sensitive = field == Field.secret || field == Field.cardNumber || field == Field.securityCode;
			var keyboardType = field switch {
				Field.username => TextField.KeyboardType.email,
				Field.website => TextField.KeyboardType.url,
				Field.cardNumber or Field.expiry or Field.securityCode => TextField.KeyboardType.number,
				_ => TextField.KeyboardType.@default
			};
			// Each built-in field kind gets its own reuse identifier.
			var fieldCell = tableView.dequeue ($"field{field}", () => new VaultFieldCell ());
			fieldCell.load (placeholder (field), value (field),
					sensitive && !revealed, sensitive,
					keyboardType,
					format (field),
					invalid: isInvalid (field));
			fieldCell.onChanged = text => setValue (field, text);
			fieldCell.onEndEditing = () => {
				fieldCell.showInvalid (isInvalid (field));
				// The website decides which sections exist; reload only when that set changed.
				if (field == Field.website && !sections.SequenceEqual (shownSections)) DispatchQueue.main.async (() => tableView.reloadData ());
			};
			// Reloads only the tapped row.
			fieldCell.onToggleReveal = () => { revealed = !revealed; tableView.reloadRows ([indexPath]); };
			return fieldCell;
		}

		public override void didSelectRow (AETableView tableView, IndexPath indexPath)
		{
			switch (sections [indexPath.section]) {
			case Section.priority: choosePriority (); return;
			case Section.delete: confirmDelete (); return;
			}
			if (fields [indexPath.row] == Field.addField) promptForField ();
		}

		/// <summary>
		/// The note row is fixed at 220 scaled units; everything else uses the table's row height.
		/// </summary>
		public override double heightForRow (AETableView tableView, IndexPath indexPath) => indexPath.section == 0 && fields [indexPath.row] == Field.note ? Units.s (220) : tableView.rowHeight;

		public override bool longPressRow (AETableView tableView, IndexPath indexPath, UIElement cell)
		{
			// Only custom fields the user added offer the Delete menu; any other row falls through
			// to the default long-press handling.
			if (removableField (indexPath) is not int index) return false;
			new Menu ().add ("Delete".localized, () => confirmRemoveField (index), glyph: "\uE74D", destructive: true).present (cell);
			return true;
		}
	}
}
