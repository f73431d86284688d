/*
 * Opens native ICU's libicui18n once, when the class is first used, and keeps the handle and major
 * version in `library`. Each `internal` property resolves its entry point by name through
 * `function` on first read and caches the delegate in a nullable field, so later reads cost
 * nothing. The delegate types fix how arguments cross to native code. A machine without ICU still
 * loads this class; the failure shows up only when a property is first read, as a
 * `DllNotFoundException`.
 */
using System;
using System.Runtime.InteropServices;

namespace Acheron;

// Native ICU on Linux, loaded at run time and bound to the entry points the formatters need.
internal static class ICULinux
{
	/// <summary>
	/// A zero handle means no library was found. Version 0 means either that or that only the
	/// unversioned link loaded, and it makes `function` skip suffixed names.
	/// </summary>
	static readonly (IntPtr library, int version) library = load();

	// Versioned sonames first, newest to oldest, then the unversioned link.
	static (IntPtr library, int version) load()
	{
		// Tries the 41 major versions from 90 down to 50, and the first that loads wins, so a
		// system with both `libicui18n.so.74` and `.so.72` binds to 74.
		for (var version = 90; version >= 50; version--)
		{
			if (NativeLibrary.TryLoad($"libicui18n.so.{version}", out var library))
			{
				return (library, version);
			}
		}

		// Only reached when no versioned soname in that range loaded.
		if (!NativeLibrary.TryLoad("libicui18n.so", out var fallback))
		{
			return (IntPtr.Zero, 0);
		}

		return (fallback, 0);
	}

	/// <summary>
	/// Example: with version 74, `function&lt;DateOpen&gt;("udat_open")` first looks up
	/// `udat_open_74`, then plain `udat_open`, and throws only if neither is exported.
	/// </summary>
	static T function<T>(string name) where T : Delegate
	{
		if (library.library == IntPtr.Zero)
		{
			throw new DllNotFoundException("ICU (libicui18n) is not installed");
		}

		// ICU usually suffixes every entry point with its major version.
		if (library.version > 0 && NativeLibrary.TryGetExport(library.library, $"{name}_{library.version}", out var versioned))
		{
			return Marshal.GetDelegateForFunctionPointer<T>(versioned);
		}

		// With version 0 this is the only lookup made.
		if (NativeLibrary.TryGetExport(library.library, name, out var export))
		{
			return Marshal.GetDelegateForFunctionPointer<T>(export);
		}

		throw new EntryPointNotFoundException("ICU has no " + name);
	}

	/// <summary>
	/// Each field stays null until its property is first read.
	/// </summary>
	static OpenLocale? _uplrules_open;
	static PluralSelect? _uplrules_select;

	static DateOpen? _udat_open;
	static DateFormat? _udat_format;

	static RelativeOpen? _ureldatefmt_open;
	static RelativeFormat? _ureldatefmt_formatNumeric;
	static RelativeFormat? _ureldatefmt_format;

	static NumberOpen? _unum_open;
	static NumberFormat? _unum_formatInt64;

	static OpenLocale? _ulistfmt_open;
	static ListFormat? _ulistfmt_format;

	static OpenLocale? _udatpg_open;
	static BestPattern? _udatpg_getBestPattern;

	/// <summary>
	/// A lookup that throws leaves the field null, so the next read tries again rather than caching
	/// the failure.
	/// </summary>
	internal static OpenLocale uplrules_open => _uplrules_open ?? (_uplrules_open = function<OpenLocale>("uplrules_open"));
	internal static PluralSelect uplrules_select => _uplrules_select ?? (_uplrules_select = function<PluralSelect>("uplrules_select"));

	internal static DateOpen udat_open => _udat_open ?? (_udat_open = function<DateOpen>("udat_open"));
	internal static DateFormat udat_format => _udat_format ?? (_udat_format = function<DateFormat>("udat_format"));

	internal static RelativeOpen ureldatefmt_open => _ureldatefmt_open ?? (_ureldatefmt_open = function<RelativeOpen>("ureldatefmt_open"));
	internal static RelativeFormat ureldatefmt_formatNumeric => _ureldatefmt_formatNumeric ?? (_ureldatefmt_formatNumeric = function<RelativeFormat>("ureldatefmt_formatNumeric"));
	internal static RelativeFormat ureldatefmt_format => _ureldatefmt_format ?? (_ureldatefmt_format = function<RelativeFormat>("ureldatefmt_format"));

	internal static NumberOpen unum_open => _unum_open ?? (_unum_open = function<NumberOpen>("unum_open"));
	internal static NumberFormat unum_formatInt64 => _unum_formatInt64 ?? (_unum_formatInt64 = function<NumberFormat>("unum_formatInt64"));

	internal static OpenLocale ulistfmt_open => _ulistfmt_open ?? (_ulistfmt_open = function<OpenLocale>("ulistfmt_open"));
	internal static ListFormat ulistfmt_format => _ulistfmt_format ?? (_ulistfmt_format = function<ListFormat>("ulistfmt_format"));

	internal static OpenLocale udatpg_open => _udatpg_open ?? (_udatpg_open = function<OpenLocale>("udatpg_open"));
	internal static BestPattern udatpg_getBestPattern => _udatpg_getBestPattern ?? (_udatpg_getBestPattern = function<BestPattern>("udatpg_getBestPattern"));

	// ICU's text is UTF-16, hence `CharSet.Unicode`; locale identifiers are plain `char*`.

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate IntPtr OpenLocale([MarshalAs(UnmanagedType.LPStr)] string locale, ref int status);

	/// <summary>
	/// `[Out]` copies the native buffer back into `keyword` after the call, and `capacity` must not
	/// exceed the array's length in chars.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int PluralSelect(IntPtr rules, double number, [Out] char[] keyword, int capacity, ref int status);

	/// <summary>
	/// `tzID` is an `IntPtr` so a null pointer can be passed, which ICU treats as the default time
	/// zone. A null `pattern` is marshalled as a null pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate IntPtr DateOpen(int timeStyle, int dateStyle, [MarshalAs(UnmanagedType.LPStr)] string locale, IntPtr tzID, int tzIDLength, string? pattern, int patternLength, ref int status);

	/// <summary>
	/// `date` is an ICU `UDate`, milliseconds since the Unix epoch.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int DateFormat(IntPtr format, double date, [Out] char[] result, int resultLength, IntPtr position, ref int status);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate IntPtr RelativeOpen([MarshalAs(UnmanagedType.LPStr)] string locale, IntPtr numberFormat, int width, int capitalizationContext, ref int status);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int RelativeFormat(IntPtr formatter, double offset, int unit, [Out] char[] result, int capacity, ref int status);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate IntPtr NumberOpen(int style, string? pattern, int patternLength, [MarshalAs(UnmanagedType.LPStr)] string locale, IntPtr parseError, ref int status);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int NumberFormat(IntPtr format, long number, [Out] char[] result, int resultLength, IntPtr position, ref int status);

	/// <summary>
	/// `strings` and `lengths` are parallel arrays of `count` entries, each string marshalled as
	/// its own UTF-16 pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int ListFormat(IntPtr formatter, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] strings, int[] lengths, int count, [Out] char[] result, int capacity, ref int status);

	/// <summary>
	/// The skeleton goes in as UTF-16 with its length given explicitly, and the pattern is written
	/// into the caller's buffer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	internal delegate int BestPattern(IntPtr generator, string skeleton, int length, [Out] char[] pattern, int capacity, ref int status);
}
