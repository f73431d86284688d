/*
 * Shows one browser page in a fixed-size GTK window as a stream of JPEG frames, and turns clicks,
 * pointer motion, scrolling and keys into DevTools `Input.*` calls handed to the `input` callback.
 * Every public method only posts work through `GtkThread.post`, so widgets are built, changed and
 * dropped inside those posted callbacks. `make` builds the widgets on the first `show` and `close`
 * drops them, so a later `show` builds them again. Each outgoing event goes through `send`, which
 * passes it to `DispatchQueue.main.async` instead of calling `input` from the GTK handler. A
 * spinner with a caption covers the page until the next frame arrives or `status(null)` is called.
 */
using Acheron;
using Gdk;
using Gtk;
using Window = Gtk.Window;
using Key = Gdk.Key;
using Action = System.Action;
using Image = Gtk.Image;
using Label = Gtk.Label;

namespace IxvoTia;

// A window showing one browser's page over the DevTools protocol as JPEG frames, keys, pointer and scroll becoming input events, with a busy overlay while a status is shown.
internal sealed class ScreencastWindow
	{
	/// <summary>
	/// Keys the page needs as named key presses rather than typed text. Each tuple holds the DOM
	/// key, the DOM code, the Windows virtual key code and the text sent with keyDown; only the two
	/// Enter keys carry text. Keys missing from this table fall through to the paste and
	/// `insertText` paths in `key`.
	/// </summary>
	private static readonly Dictionary<Key, (string, string, int, string?)> keys = new Dictionary<Key, (string, string, int, string?)>
		{
			[Key.BackSpace] = ("Backspace", "Backspace", 8, null),
			[Key.Tab] = ("Tab", "Tab", 9, null),
			[Key.Return] = ("Enter", "Enter", 13, "\r"),
			[Key.KP_Enter] = ("Enter", "NumpadEnter", 13, "\r"),
			[Key.Escape] = ("Escape", "Escape", 27, null),
			[Key.Delete] = ("Delete", "Delete", 46, null),
			[Key.Left] = ("ArrowLeft", "ArrowLeft", 37, null),
			[Key.Up] = ("ArrowUp", "ArrowUp", 38, null),
			[Key.Right] = ("ArrowRight", "ArrowRight", 39, null),
			[Key.Down] = ("ArrowDown", "ArrowDown", 40, null),
			[Key.Home] = ("Home", "Home", 36, null),
			[Key.End] = ("End", "End", 35, null),
		};

	private string title;
	private int width;
	private int height;
	private Action<string, Dictionary<string, object?>> input;
	private Action closed;
	private Window? window;
	private Image? image;
	private Gtk.Box? notice;
	private Spinner? spinner;
	private Label? label;
	private string? statusText;
	/// <summary>
	/// Event time in milliseconds of the last forwarded pointer move, used to forward at most one
	/// move every 50 ms.
	/// </summary>
	private uint lastMove;

	public ScreencastWindow(string title, int width, int height, Action<string, Dictionary<string, object?>> input, Action closed)
	: base()
		{
		this.title = title;
		this.width = width;
		this.height = height;
		this.input = input;
		this.closed = closed;
		}

	// Raised to where a person can see it, showing a page already in memory without waiting on the browser.
	public void show()
		{
		GtkThread.post(() =>
			{
			// The widgets are built on the first show, and again after `close` has dropped them.
			if (window == null)
				window = make();
			window.ShowAll();
			// Applies a status set while no widgets existed, since `showStatus` skips its work in
			// that case.
			showStatus();
			window.KeepAbove = true;
			window.Present();
			});
		}

	// The caption over the page, or none for the live page.
	public void status(string? text)
		{
		GtkThread.post(() =>
			{
			statusText = text;
			showStatus();
			});
		}

	private void showStatus()
		{
		// Before the first `show` or after `close`, the text is only kept in `statusText` and is
		// applied later by `show`.
		if (notice == null || spinner == null || label == null)
			return;
		label.Text = statusText ?? "";
		notice.Visible = statusText != null;
		spinner.Active = statusText != null;
		}

	// Hidden without being destroyed, so it can be shown again.
	public void hide()
		{
		GtkThread.post(() => window?.Hide());
		}

	public void close()
		{
		GtkThread.post(() =>
			{
			window?.Destroy();
			window = null;
			image = null;
			notice = null;
			spinner = null;
			label = null;
			});
		}

	// One JPEG frame, replacing the page shown and clearing the status.
	public void frame(byte[] jpeg)
		{
		GtkThread.post(() =>
			{
			// Frames that arrive while the window is hidden or not yet built are dropped.
			if (image == null || window?.Visible != true)
				return;
			Pixbuf? previous = image.Pixbuf;
			try
				{
				// A frame that fails to decode is skipped, leaving the last good page and the
				// status unchanged.
				image.Pixbuf = new Pixbuf(jpeg);
				}
			catch
				{
				return;
				}
			// The old pixbuf is released only after the new one has been set.
			previous?.Dispose();
			if (statusText != null)
				{
				statusText = null;
				showStatus();
				}
			});
		}

	private Window make()
		{
		Window window = new Window(title) { Resizable = false };
		window.SetPosition(WindowPosition.Center);
		string icon = Path.Combine(AppContext.BaseDirectory, "assets", "linux", "mitra-256.png");
		if (File.Exists(icon))
			window.Icon = new Pixbuf(icon);
		image = new Image();
		image.SetSizeRequest(width, height);
		EventBox surface = new EventBox { CanFocus = true };
		surface.AddEvents((int)(EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask | EventMask.ScrollMask | EventMask.SmoothScrollMask | EventMask.KeyPressMask));
		surface.Add(image);
		surface.ButtonPressEvent += (_, args) =>
			{
			// GTK adds extra double-click and triple-click events after the normal presses, so
			// skipping them keeps one `mousePressed` per physical press.
			if (args.Event.Type != EventType.ButtonPress)
				return;
			surface.GrabFocus();
			mouse("mousePressed", args.Event.X, args.Event.Y, args.Event.Button);
			};
		surface.ButtonReleaseEvent += (_, args) => mouse("mouseReleased", args.Event.X, args.Event.Y, args.Event.Button);
		surface.MotionNotifyEvent += (_, args) =>
			{
			// Throttles pointer moves: with moves at 1000, 1030 and 1060 ms, the one at 1030 is
			// dropped because only 30 ms passed.
			if (args.Event.Time - lastMove < 50)
				return;
			lastMove = args.Event.Time;
			mouse("mouseMoved", args.Event.X, args.Event.Y, 0);
			};
		surface.ScrollEvent += (_, args) =>
			{
			// Each discrete wheel step becomes 100 pixels and smooth deltas are scaled by 50, so a
			// DeltaY of 0.5 sends 25. Sideways scrolling gives 0, and then nothing is sent.
			double vertical = args.Event.Direction switch
				{
					ScrollDirection.Up => -100,
					ScrollDirection.Down => 100,
					ScrollDirection.Smooth => args.Event.DeltaY * 50,
					_ => 0
				};
			if (vertical != 0)
				send("Input.dispatchMouseEvent", new Dictionary<string, object?>
					{
						["type"] = "mouseWheel",
						["x"] = args.Event.X,
						["y"] = args.Event.Y,
						["deltaX"] = 0,
						["deltaY"] = vertical
					});
			};
		window.KeyPressEvent += (_, args) => key(args.Event);
		window.DeleteEvent += (_, args) =>
			{
			// Setting `RetVal` keeps GTK from destroying the window, so it is only hidden and can
			// be shown again, while `closed` is reported later through the dispatch queue.
			args.RetVal = true;
			window.Hide();
			DispatchQueue.main.async(closed);
			};
		spinner = new Spinner();
		spinner.SetSizeRequest(32, 32);
		label = new Label();
		notice = new Gtk.Box(Orientation.Vertical, 12) { Halign = Align.Center, Valign = Align.Center };
		notice.PackStart(spinner, false, false, 0);
		notice.PackStart(label, false, false, 0);
		Overlay overlay = new Overlay();
		overlay.Add(surface);
		overlay.AddOverlay(notice);
		window.Add(overlay);
		return window;
		}

	private void mouse(string type, double x, double y, uint button)
		{
		// GTK buttons 1, 2 and 3 map to the protocol's button names. Any other number, including
		// the 0 passed for moves, becomes "none".
		string precise = button switch
			{
				1 => "left",
				2 => "middle",
				3 => "right",
				_ => "none"
			};
		Dictionary<string, object?> parameters = new Dictionary<string, object?>
			{
				["type"] = type,
				["x"] = x,
				["y"] = y,
				["button"] = precise
			};
		// Presses and releases carry a click count of 1, while moves leave it out.
		if (type != "mouseMoved")
			parameters["clickCount"] = 1;
		send("Input.dispatchMouseEvent", parameters);
		}

	private void key(EventKey key)
		{
		if (keys.TryGetValue(key.Key, out (string, string, int, string?) named))
			{
			Dictionary<string, object?> down = new Dictionary<string, object?>
				{
					["type"] = "keyDown",
					["key"] = named.Item1,
					["code"] = named.Item2,
					["windowsVirtualKeyCode"] = named.Item3
				};
			if (named.Item4 != null)
				down["text"] = named.Item4;
			send("Input.dispatchKeyEvent", down);
			send("Input.dispatchKeyEvent", new Dictionary<string, object?>
				{
					["type"] = "keyUp",
					["key"] = named.Item1,
					["code"] = named.Item2,
					["windowsVirtualKeyCode"] = named.Item3
				});
			return;
			}
		// Ctrl+V pastes the clipboard text as one `insertText` call. Any other Control combination
		// sends nothing.
		bool control = ((int)key.State & (int)ModifierType.ControlMask) != 0;
		if (control && (key.Key == Key.v || key.Key == Key.V))
			{
			string? text = Clipboard.Get(Atom.Intern("CLIPBOARD", false)).WaitForText();
			if (text != null && text.Length > 0)
				send("Input.insertText", new Dictionary<string, object?>
					{
						["text"] = text
					});
			return;
			}
		if (control)
			return;
		// `ToUnicode` gives 0 for keys with no character. Control characters below 32 and DEL
		// (127) are skipped, while for example 'a' (97) is sent as "a".
		uint code = Keyval.ToUnicode(key.KeyValue);
		if (code >= 32 && code != 127)
			send("Input.insertText", new Dictionary<string, object?>
				{
					["text"] = char.ConvertFromUtf32((int)code)
				});
		}

	private void send(string method, Dictionary<string, object?> parameters)
		{
		DispatchQueue.main.async(() => input(method, parameters));
		}
	}
