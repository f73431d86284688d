/*
 * Asks ICU's pattern generator for a locale's best pattern for a skeleton. It caches generators
 * per locale and results per skeleton and locale, with the lock on generators guarding both
 * dictionaries. On failure it returns the skeleton itself.
 */
using static Acheron.ICULinux;

namespace Acheron;


static class ICUPatterns
{
	const string library = "icu.dll";
	const int bufferOverflow = 15;

	static readonly Dictionary<string, nint> generators = [];
	static readonly Dictionary<(string skeleton, string locale), string> patterns = [];

	public static string bestPattern(string skeleton, string locale)
	{
		lock (generators)
		{
			if (patterns.TryGetValue((skeleton, locale), out string? cached)) return cached;
			if (!generators.TryGetValue(locale, out nint generator))
			{
				int error = 0;
				generator = udatpg_open(locale.Replace('-', '_'), ref error);
				// A failed open returns the skeleton and is not cached, so a later call tries
				// again.
				if (error > 0) return skeleton;
				generators[locale] = generator;
			}
			char[] buffer = new char[64];
			int needed = 0;
			int length = udatpg_getBestPattern(generator, skeleton, skeleton.Length, buffer, buffer.Length, ref needed);
			// Despite its name, needed holds the ICU error code here, and overflow triggers one
			// retry with the reported length plus one.
			if (needed == bufferOverflow)
			{
				buffer = new char[length + 1];
				needed = 0;
				length = udatpg_getBestPattern(generator, skeleton, skeleton.Length, buffer, buffer.Length, ref needed);
			}
			// Any remaining error caches the skeleton as the answer for that skeleton and locale.
			string result = needed > 0 ? skeleton : new string(buffer, 0, length);
			patterns[(skeleton, locale)] = result;
			return result;
		}
	}
}
