/*
 * Runs the phone-number flow for linking a WhatsApp account as a settings table. The number comes
 * from an account id or from the user's own number and is checked as E.164. It is then sent to
 * ConnectorAPI.linkWhatsApp, and the returned code is shown for entry on the phone. After that a
 * timer polls whatsAppLinkStatus until a status reports a linked connection, and finish then pops
 * the controller and hands the connection to onLinked. The sections list is rebuilt from status,
 * asksNumber and code expiry on every access, so each change to those fields is followed by a
 * table reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Acheron;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Text;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia
{
  /// <summary>
  /// Links a service to a WhatsApp account by phone number: asks for a code to enter on the phone, then
  /// polls until the phone confirms.
  /// </summary>
  public class WhatsAppLinkViewController : SettingsTableViewController
  {
    // MARK: - Properties

    /// <summary>
    /// Receives the linked connection once the phone confirms.
    /// </summary>
    public Action<ConnectorConnection> onLinked;

    /// <summary>
    /// Called from teardown when the controller goes away before a connection was handed out.
    /// </summary>
    public Action onCancel;

    /// <summary>
    /// True while a code request is in flight; it blocks a second requestCode and greys the action
    /// rows.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Latest link status. It is null before the first reply, and again after a failed request or a
    /// switch to another number.
    /// </summary>
    private WhatsAppLinkStatus status;
    /// <summary>
    /// Set by finish or teardown; afterwards request replies and polls return early, and onCancel
    /// is not called.
    /// </summary>
    private bool finished;
    /// <summary>
    /// Keeps viewDidAppear from requesting a code more than once when the view appears again.
    /// </summary>
    private bool requestedOnOpen;
    /// <summary>
    /// Starts true only when the prefilled number fails e164; failures and useDifferentNumber set
    /// it back to true.
    /// </summary>
    private bool asksNumber;
    private string phone = "";

    private readonly AETimer poller = new AETimer();
    private readonly SpinnerView busySpinner = new SpinnerView(SpinnerView.Size.small);

    /// <summary>
    /// The table shows either number and request, or code and phone, as chosen by sections.
    /// </summary>
    private enum Section
    {
      number,
      request,
      code,
      phone,
    }

    /// <summary>
    /// Prefills the number from the account id, else from the user's own number, and asks for it only
    /// when neither gives a valid number.
    /// </summary>
    public WhatsAppLinkViewController(string accountId = null) : base(true)
    {
      phone = phoneOf(accountId);
      if (phone.Length == 0)
        phone = StringDaltalia.toE164(Observers.user.phoneNumber) ?? "";

      // An invalid prefill keeps the field on screen, and the automatic request in viewDidAppear
      // then returns without calling the API.
      asksNumber = e164(phone) == null;
    }

    /// <summary>
    /// The number a WhatsApp account id stands for.
    /// </summary>
    public static string phoneOf(string accountId)
    {
      // Seven to fifteen digits with no leading zero, an optional ":digits" suffix, and one of two
      // domains; null is matched as "".
      var m = Regex.Match(accountId ?? "",
        "^([1-9][0-9]{6,14})(?::[0-9]+)?@(?:c\\.us|s\\.whatsapp\\.net)$");

      // Group 1 holds only the digits, so the plus is added here.
      return m.Success ? "+" + m.Groups[1].Value : "";
    }

    // MARK: - Computed properties

    /// <summary>
    /// A plus and six to fifteen digits, the first not zero; null for anything else.
    /// </summary>
    public static string e164(string raw)
    {
      var s = raw.Trim();
      if (!s.StartsWith('+'))
        return null;

      // Anything but ASCII digits after the plus is dropped, so "+1 (555) 123-4567" becomes
      // "+15551234567".
      var digits = new string(s.Where(char.IsAsciiDigit).ToArray());
      // The digit count is taken after stripping, so "+12345" fails on length and "+0123456" fails
      // on its leading zero.
      if (digits.Length < 6 || digits.Length > 15 || digits.StartsWith('0'))
        return null;

      return "+" + digits;
    }

    /// <summary>
    /// A code expires only when the status carries an expiry at or before now; a status with no
    /// expiry never expires.
    /// </summary>
    private bool codeExpired => status?.codeExpiresAt is Date at && at <= Date.now;
    /// <summary>
    /// showsCode and expired split a present code by expiry, and both are false when there is no
    /// code.
    /// </summary>
    private bool showsCode => status?.code != null && !codeExpired;
    private bool expired => status?.code != null && codeExpired;

    private List<Section> sections
    {
      get
      {
        // Top to bottom: the number first (sometimes the whole job), then the code.
        if (!showsCode && !expired && asksNumber)
          return new List<Section> { Section.number, Section.request };

        // Code and phone sections also show before the first code arrives when no number is asked
        // for; the code rows then read as waiting.
        return new List<Section> { Section.code, Section.phone };
      }
    }

    /// <summary>
    /// Returns null for sections without a note; viewForFooter then gives no view, and
    /// heightForFooter gives a small gap.
    /// </summary>
    private string footerNote(Section section)
    {
      switch (section)
      {
        case Section.request:
          return "WhatsApp gives you a code to enter on your phone. No Mac needed. The first link can take a couple of minutes.".localized;
        case Section.code:
          return expired
            ? "WhatsApp codes last a few minutes. Get a new one when you’re ready to enter it.".localized
            : "In WhatsApp on your phone, go to Settings > Linked devices > Link a device > Link with phone number instead, and enter this code.".localized;
        default:
          return null;
      }
    }

    private void useDifferentNumber()
    {
      // Stopping the poller and clearing status makes sections fall back to number and request.
      poller.stop();
      status = null;
      asksNumber = true;
      tableView.reloadData();
    }

    // MARK: - Methods

    private void setBusy(bool busy)
    {
      this.busy = busy;
      busySpinner.isHidden = !busy;
      if (busy) busySpinner.startAnimating();
      else busySpinner.stopAnimating();
      // The reload lets the request and code rows pick up busy for their labels, colours and
      // selectability.
      tableView.reloadData();
    }

    private void requestCode()
    {
      // The normalized number is the one sent, not the raw field text.
      if (busy || e164(phone) is not string number) return;

      setBusy(true);

      ConnectorAPI.linkWhatsApp(number, status =>
      {
        setBusy(false);
        // The first reply may already report the phone as linked; finish then hands it out and no
        // polling starts. finished also drops a reply that arrives after teardown.
        if (finished || finish(status)) return;

        this.status = status;
        tableView.reloadData();

        // Poll so a linked phone is noticed and an expired code is shown as such.
        poller.configure(2, poll);
        poller.start();
      }, reason =>
      {
        // Back to the number field, so the number can be corrected.
        asksNumber = true;
        status = null;
        setBusy(false);
        new Alert("Couldn’t link WhatsApp".localized, ConnectorErrorCopy.message(reason)).addAction(
          "OK".localized, Alert.ActionStyle.@default).present(this);
      });
    }

    private void poll()
    {
      if (finished) return;

      // An expired code stops polling and leaves the expired rows on screen until the user asks
      // for a new code.
      if (codeExpired)
      {
        poller.stop();
        tableView.reloadData();
        return;
      }

      ConnectorAPI.whatsAppLinkStatus(status =>
      {
        if (finish(status)) return;
        // Only a reply with a different code replaces the stored status, so replies with no code
        // or the same code cause no reload.
        if (status.code is null || status.code == this.status?.code) return;

        this.status = status;
        tableView.reloadData();
      }, err =>
      {
        // A failed poll is ignored; the next one tries again.
      });
    }

    /// <summary>
    /// True once the phone has confirmed and the connection is handed out.
    /// </summary>
    private bool finish(WhatsAppLinkStatus status)
    {
      // Links without a connection count as not finished, and finished makes the hand-out happen
      // at most once.
      if (finished || !status.isLinked || status.connection is not ConnectorConnection connection)
        return false;

      // Set before the pop, so teardown, which checks it, does not also call onCancel.
      finished = true;
      poller.stop();
      navigationController?.popViewController(false);
      onLinked?.Invoke(connection);
      return true;
    }

    public override void setupSubviews()
    {
      base.setupSubviews();

      title = "WhatsApp";
      tableView.rowHeight = Units.s(46);
      tableView.separatorColor = Theme.separator;

      // Hidden until setBusy(true) shows it.
      busySpinner.isHidden = true;
      view.addSubview(busySpinner);
    }

    public override void colorSubviews()
    {
      base.colorSubviews();
      busySpinner.color = Theme.textSubtle;
    }

    public override void layoutSubviews()
    {
      base.layoutSubviews();

      var spinnerSize = Units.s(20);
      // Top right, below the safe-area inset, 20 scaled units square; brought to the front so the
      // table does not cover it.
      busySpinner.topRight(-spinnerSize, safeAreaInsets.top + Units.s(10), spinnerSize, spinnerSize);
      view.bringSubviewToFront(busySpinner);
    }

    public override void viewDidAppear(bool animated)
    {
      base.viewDidAppear(animated);

      // No request once one was made or a status is already held.
      if (requestedOnOpen || status != null) return;

      requestedOnOpen = true;
      requestCode();
    }

    public override void teardown()
    {
      base.teardown();
      poller.stop();

      // onCancel fires only if no connection was handed out; finished is set afterwards so a
      // second teardown stays silent.
      if (!finished) onCancel?.Invoke();
      finished = true;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath)
    {
      // The code row is taller, so the code reads large.
      if (sections[indexPath.section] == Section.code && indexPath.row == 0)
        return Units.s(72);

      return Units.s(46);
    }

    public override UIElement viewForFooter(AETableView tableView, int section)
    {
      // heightForFooter uses the same note, so the view and its height agree.
      if (footerNote(sections[section]) is not string note) return null;

      return new SettingsSectionFooterView(note, tableView);
    }

    public override double heightForFooter(AETableView tableView, int section)
    {
      if (footerNote(sections[section]) is not string note)
        return Units.s(8);

      return SettingsSectionFooterView.height(note, tableView);
    }

    public override bool canSelectRow(AETableView tableView, IndexPath indexPath)
    {
      switch (sections[indexPath.section])
      {
        case Section.request:
          return !busy && e164(phone) != null;

        case Section.code:
          // Row 0 copies a live code; row 1 can be tapped only when the code expired and no
          // request is running, so the waiting row is inert.
          return indexPath.row == 0 ? showsCode : expired && !busy;

        case Section.phone:
          // Row 0 only shows the number; row 1 switches it.
          return indexPath.row == 1 && !busy;

        default:
          return false;
      }
    }

    public override void didSelectRow(AETableView tableView, IndexPath indexPath)
    {
      switch (sections[indexPath.section])
      {
        case Section.request:
          requestCode();
          break;

        case Section.code:
          // A new code, or copying the one on screen.
          if (indexPath.row == 1)
          {
            requestCode();
          }
          else if (status?.code is string code)
          {
            // Puts the shown code on the system clipboard through a WinRT DataPackage.
            var package = new DataPackage();
            package.SetText(code);
            Clipboard.SetContent(package);
          }
          break;

        case Section.phone:
          useDifferentNumber();
          break;
      }
    }

    public override int numberOfSections(AETableView tableView) => sections.Count;

    public override int numberOfRows(AETableView tableView, int section)
    {
      switch (sections[section])
      {
        case Section.code:
        case Section.phone:
          return 2;

        default:
          return 1;
      }
    }

    public override UIElement cell(AETableView tableView, IndexPath indexPath)
    {
      if (sections[indexPath.section] is Section.number)
      {
        var field = tableView.dequeue<VaultFieldCell>("field", () => new VaultFieldCell());
        field.load("Phone number".localized, phone, false, false, TextField.KeyboardType.phone);
        // The handler is set again each time the cell is built, because dequeued cells are reused.
        field.onChanged = text =>
        {
          // Reload only when the number turns valid or invalid; reloading on every keystroke would
          // disturb typing. The reload rebuilds this cell too, so it is laid out at once and the
          // field takes its focus back before the next key.
          var wasValid = e164(phone) != null;
          phone = text;
          // Example: adding a sixth digit to "+12345" makes the number valid, so the table reloads
          // and the request row turns tappable.
          if (wasValid != (e164(text) != null)) { tableView.reloadData(); tableView.layoutIfNeeded(); field.beginEditing(); }
        };

        return field;
      }

      if (sections[indexPath.section] == Section.phone && indexPath.row == 0)
      {
        // The number the code is for; changed with the row below.
        var cell = tableView.dequeue<DMTableViewCell>("value", () => new DMTableViewCell(AETableViewCell.Style.value1));
        cell.accessoryType = AETableViewCell.Accessory.none;
        cell.textLabel.text = "Phone number".localized;
        cell.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textBold, Alignment.natural);
        cell.detailTextLabel.text = Daltalia.formatPhoneNumber(phone);
        cell.detailTextLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle,
          Screen.layoutIsRTL ? Alignment.left : Alignment.right);

        return cell;
      }

      var info = tableView.dequeue<DMTableViewCell>("cell", () => new DMTableViewCell(AETableViewCell.Style.@default));
      info.accessoryType = AETableViewCell.Accessory.none;

      if (sections[indexPath.section] == Section.request)
      {
        // Mirrors canSelectRow for the request row, so it is tinted exactly when a tap would
        // request a code.
        var send = !busy && e164(phone) != null;
        info.textLabel.text = busy ? "Getting a code…".localized
          : (status?.code != null ? "Get a new code".localized : "Get code".localized);
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S),
          send ? Theme.checkmarkTint : Theme.textSubtle, Alignment.natural);
      }
      else if (sections[indexPath.section] == Section.phone)
      {
        info.textLabel.text = "Use a different number".localized;
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S),
          busy ? Theme.textSubtle : Theme.checkmarkTint, Alignment.natural);
      }
      else if (indexPath.row == 0 && expired)
      {
        info.textLabel.text = "That code expired. Get a new one.".localized;
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);
      }
      else if (expired)
      {
        info.textLabel.text = busy ? "Getting a code…".localized : "Get a new code".localized;
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S),
          busy ? Theme.textSubtle : Theme.checkmarkTint, Alignment.natural);
      }
      else if (indexPath.row == 0 && showsCode)
      {
        info.textLabel.text = status?.code ?? "";
        // The code is drawn in monospaced Consolas at 26 scaled points, centred in the taller row.
        info.textLabel.pen = new Pen(new Font(new FontFamily("Consolas"), 26 * Units.S,
          FontWeights.SemiBold, FontStyle.Normal), Theme.textBold, Alignment.center);
      }
      else if (indexPath.row == 0)
      {
        // Shown when the code section appears before any code, that is, while asksNumber is false
        // and status is still null.
        info.textLabel.text = "Getting a code…".localized;
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);
      }
      else
      {
        info.textLabel.text = "Waiting for your phone…".localized;
        info.textLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.natural);
      }

      return info;
    }
  }
}
