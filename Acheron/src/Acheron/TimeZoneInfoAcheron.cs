using System;

namespace Acheron;

/// <summary>
/// Cross-platform adapters for <see cref="TimeZoneInfo"/>: the zone's IANA name where one is
/// known or can be converted from a Windows id, otherwise its <c>Id</c>.
/// </summary>
public static class TimeZoneInfoAcheron
{
	extension(TimeZoneInfo zone)
	{
		// Falls back to the plain Id when the zone has no IANA id and no conversion exists.
		public string identifier => zone.HasIanaId ? zone.Id : (TimeZoneInfo.TryConvertWindowsIdToIanaId(zone.Id, out var iana) ? iana : zone.Id);
	}
}
