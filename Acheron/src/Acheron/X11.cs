/*
 * Calls libX11 directly to read the desktop work area, the pointer position and the resource
 * string, and to activate, minimize, move or resize a window and set its icon. A shared display
 * connection opens lazily on first use. If the library is missing it stays 0, and the members that
 * use it return null or do nothing. native obtains a window's display and id from the Uno X11 host
 * by reflection. Window-manager requests are sent as 32-bit client messages to the root window,
 * using the display carried in Native.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using SkiaSharp;

namespace Acheron;

/// <summary>
/// A light binding for Linux's X11 display system.
/// </summary>
public static class X11 {
	/// <summary>
	/// Pairs the X display pointer with the X window id that native reads from the Uno host.
	/// </summary>
	public readonly record struct Native(nint display, nint window);

	/// <summary>
	/// Passed as the direction argument of _NET_WM_MOVERESIZE: 0 to 7 are the edges and corners,
	/// running clockwise from the top-left, and 8 is a move.
	/// </summary>
	public enum Drag {
		topLeft = 0,
		top = 1,
		topRight = 2,
		right = 3,
		bottomRight = 4,
		bottom = 5,
		bottomLeft = 6,
		left = 7,
		move = 8,
	}

	private const string library = "libX11.so.6";
	private const long anyPropertyType = 0;
	private const int clientMessage = 33;
	/// <summary>
	/// Sending with both substructure masks on the root window is how the window manager receives
	/// the request.
	/// </summary>
	private const long substructureRedirectMask = 1 << 20;
	private const long substructureNotifyMask = 1 << 19;

	/// <summary>
	/// Field order mirrors Xlib's XClientMessageEvent; the five data slots are C longs, which nint
	/// matches on 64-bit Linux.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct ClientMessageEvent {
		public int type;
		public nint serial;
		public int sendEvent;
		public nint display;
		public nint window;
		public nint messageType;
		public int format;
		public nint l0;
		public nint l1;
		public nint l2;
		public nint l3;
		public nint l4;
	}

	[DllImport(library)]
	private static extern nint XOpenDisplay(nint name);

	[DllImport(library)]
	private static extern nint XDefaultRootWindow(nint display);

	[DllImport(library)]
	private static extern nint XInternAtom(nint display, string name, bool onlyIfExists);

	[DllImport(library)]
	private static extern int XGetWindowProperty(nint display, nint window, nint property, long offset, long length, bool delete, nint type, out nint actualType, out int actualFormat, out ulong items, out ulong bytesAfter, out nint data);

	[DllImport(library)]
	private static extern int XFree(nint data);

	[DllImport(library)]
	private static extern int XSendEvent(nint display, nint window, bool propagate, long mask, ref ClientMessageEvent message);

	[DllImport(library)]
	private static extern int XUngrabPointer(nint display, nint time);

	[DllImport(library)]
	private static extern int XFlush(nint display);

	[DllImport(library)]
	private static extern int XIconifyWindow(nint display, nint window, int screen);

	[DllImport(library)]
	private static extern int XDefaultScreen(nint display);

	[DllImport(library)]
	private static extern nint XResourceManagerString(nint display);
	
	[DllImport(library)]
	private static extern bool XQueryPointer(nint display, nint window, out nint root, out nint child, out int rootX, out int rootY, out int windowX, out int windowY, out uint mask);

	[DllImport(library)]
	private static extern int XChangeProperty(nint display, nint window, nint property, nint type, int format, int mode, nint data, int elements);

	private static nint _display;
	/// <summary>
	/// A failed open leaves the field at 0, so open is attempted again on the next access.
	/// </summary>
	private static nint display => _display != 0 ? _display : _display = open();

	/// <summary>
	/// Resolved once; it is null when the Uno X11 runtime type cannot be found, and native then
	/// returns null.
	/// </summary>
	private static readonly System.Reflection.MethodInfo? hostForWindow =
		Type.GetType("Uno.UI.Runtime.X11.X11XamlRootHost, Uno.UI.Runtime.X11")?.GetMethod("GetHostFromWindow",
			System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

	private static nint open() {
		try {
			return XOpenDisplay(0);
		}
		catch (DllNotFoundException) {
			return 0;
		}
	}

	/// <summary>x, y, width, height</summary>
	public static (int x, int y, int width, int height)? workArea {
		get {
			if (display == 0) return null;

			nint atom = XInternAtom(display, "_NET_WORKAREA", true);
			if (atom == 0) return null;

			// Asks for four longs from offset 0, which holds the first desktop's x, y, width and
			// height.
			if (XGetWindowProperty(display, XDefaultRootWindow(display), atom, 0, 4, false, (nint)anyPropertyType, out nint _, out int format, out ulong count, out _, out nint ptr)
				!= 0 || ptr == 0)
				return null;

			try {
				// Format-32 data comes back from Xlib as C longs, which is why it is copied into a
				// long array.
				if (format != 32 || count < 4) return null;

				long[] values = new long[4];
				Marshal.Copy(ptr, values, 0, 4);
				return ((int)values[0], (int)values[1], (int)values[2], (int)values[3]);
			}
			finally {
				// The finally block frees the buffer on the early return as well as on success.
				_ = XFree(ptr);
			}
		}
	}

	public static Native? native(Window window) {
		var host = hostForWindow?.Invoke(null, [window]);
		var x11Window = host?.GetType().GetProperty("RootX11Window", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(host);
		var type = x11Window?.GetType();

		if (type is null) return null;
		if (type.GetProperty("Display")?.GetValue(x11Window) is not nint display) return null;
		// A zero window id is treated as a window that does not exist yet.
		if (type.GetProperty("Window")?.GetValue(x11Window) is not nint win || win == 0) return null;
		
		return new(display, win);
	}

	private static void send(Native window, string type, long l0, long l1, long l2, long l3, long l4) {
		var e = new ClientMessageEvent {
			type = clientMessage,
			sendEvent = 1,
			display = window.display,
			window = window.window,
			messageType = XInternAtom(window.display, type, false),
			format = 32,
			l0 = (nint)l0,
			l1 = (nint)l1,
			l2 = (nint)l2,
			l3 = (nint)l3,
			l4 = (nint)l4,
		};
		_ = XSendEvent(window.display, XDefaultRootWindow(window.display), false, substructureRedirectMask | substructureNotifyMask, ref e);

		_ = XFlush(window.display);
	}

	public static string? resources => display == 0 ? null : Marshal.PtrToStringAnsi(XResourceManagerString(display));

	/// <summary>
	/// Source indication 2 marks the activation as requested directly by the user.
	/// </summary>
	public static void activate(Native window) => send(window, "_NET_ACTIVE_WINDOW", 2, 0, 0, 0, 0);

	public static (int x, int y)? pointer
		=> display == 0 || !XQueryPointer(display, XDefaultRootWindow(display), out _, out _, out int rootX, out int rootY, out _, out _, out _) ? null : (rootX, rootY);

	public static void beginDrag(Native window, Drag drag, int button = 1) {
		if (pointer is not (var x, var y)) return;

		// Releases any pointer grab so that the window manager can take the pointer for the move
		// or resize; 0 means the current time.
		_ = XUngrabPointer(window.display, 0);

		// Passes the root-relative pointer position, the direction, the mouse button and source
		// indication 1 for a normal application.
		send(window, "_NET_WM_MOVERESIZE", x, y, (int)drag, button, 1);
	}

	public static void minimize(Native window) {
		_ = XIconifyWindow(window.display, window.window, XDefaultScreen(window.display));
		_ = XFlush(window.display);
	}

	public static void setIcon(Window window, byte[] png) {
		if (native(window) is {} nat) setIcon(nat, png);
		else window.Activated += onActivated;
		return;

		void onActivated(object a, WindowActivatedEventArgs __) {
			if (native(window) is not {} nat) return;
			window.Activated -= onActivated;
			setIcon(nat, png);
		}
	}

	private static void setIcon(Native window, byte[] png) {
		if (display == 0) return;

		using SKBitmap? original = SKBitmap.Decode(png);
		if (original is null) return;

		List<nint> data = [];

		// Several sizes are stored so that the window manager can pick the closest one.
		int[] sizes = [256, 128, 64, 48, 32, 24, 16];

		foreach (int size in sizes) {
			using SKBitmap? scaled = original.Resize(new SKImageInfo(size, size, SKColorType.Bgra8888, SKAlphaType.Unpremul), new SKSamplingOptions(SKCubicResampler.Mitchell));
			if (scaled is null) continue;

			// _NET_WM_ICON is a flat list of width, height and then width × height pixels for each
			// size, so the seven sizes add up to 14 plus the sum of the squared sizes.
			data.Add(size);
			data.Add(size);

			foreach (SKColor pixel in scaled.Pixels)
				data.Add((nint)(uint)((pixel.Alpha << 24) | (pixel.Red << 16) | (pixel.Green << 8) | pixel.Blue));
		}

		if (data.Count == 0) return;
		nint[] array = data.ToArray();
		// Pinned so the garbage collector cannot move the array while X reads from its address.
		GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);

		try {
			// Mode 0 replaces any existing icon property; the element count is the number of
			// 32-bit items, not bytes.
			_ = XChangeProperty(display, window.window, XInternAtom(display, "_NET_WM_ICON", false), XInternAtom(display, "CARDINAL", false), 32, 0, handle.AddrOfPinnedObject(), array.Length);
			_ = XFlush(display);
		}
		finally {
			handle.Free();
		}
	}
}
