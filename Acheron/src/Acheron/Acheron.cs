using System.Reflection;
using System.Runtime.InteropServices;
using Uno.UI.Hosting;
using Windows.ApplicationModel;
using Windows.Storage;
using Application = Microsoft.UI.Xaml.Application;

namespace Acheron;

public static class AcheronApp {
	/// <summary>
	/// Not used by the shown code.
	/// </summary>
	const int noPackage = 15700;	// APPMODEL_ERROR_NO_PACKAGE - "The process has no package identity"

	/// <summary>The UI thread's dispatcher queue while its loop is running; null otherwise.</summary>
	public static Microsoft.UI.Dispatching.DispatcherQueue? dispatcher { get; internal set; }

	/// <summary>Whether the app has been closed.</summary>
	public static bool closed { get; internal set; }

	/// <summary>
	/// Whether the process was launched with a package identity, i.e. running packaged.
	/// </summary>
	/// <returns>Whether the process was launched with a package identity.</returns>
	static bool hasPackageIdentity() {
		// Always false here, so packaged is false and the directories below always take their
		// unpackaged paths.
		return false;
	}

	[DllImport("kernel32.dll")]
	static extern int GetCurrentPackageFullName(ref uint length, nint name);

	/// <summary>Whether the process was launched with a package identity, i.e. running packaged.</summary>
	public static bool packaged { get; } = hasPackageIdentity();

	/// <summary>
	/// The configuration directory when packaged, otherwise the directory the app was started from.
	/// </summary>
	public static string harnessDirectory =>
		packaged ? directory : AppContext.BaseDirectory;

	/// <summary>
	/// The directory to configure the app with: a Release folder in the package's local folder when packaged, otherwise in
	/// a folder named after the app under the local application data folder.
	/// </summary>
	public static string directory { get; set; } =
		Path.Combine(packaged
			? ApplicationData.Current.LocalFolder.Path
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), Assembly.GetEntryAssembly()?.GetName().Name ?? "Acheron"),
			"Release");
}

/// <summary>
/// Margins on each side of a rectangle, in the order top, left, bottom, right.
/// </summary>
public struct EdgeInsets {
	public double top, left, bottom, right;

	/// <summary>
	/// All four sides are zero.
	/// </summary>
	public static readonly EdgeInsets zero;

	public EdgeInsets(double top = 0, double left = 0, double bottom = 0, double right = 0) {
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}

	/// <summary>
	/// Compares exactly, so sides that differ only by rounding are treated as unequal.
	/// </summary>
	public override readonly bool Equals(object? other) =>
		other is EdgeInsets insets && insets.top == top && insets.left == left && insets.bottom == bottom && insets.right == right;

	public override readonly int GetHashCode() => HashCode.Combine(top, left, bottom, right);

	public static bool operator ==(EdgeInsets a, EdgeInsets b) => a.Equals(b);
	public static bool operator !=(EdgeInsets a, EdgeInsets b) => !a.Equals(b);
}
