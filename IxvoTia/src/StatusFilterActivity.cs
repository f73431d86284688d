/*
 * Adds extension members to StatusFilter: its integer raw value, a localized title, a checked
 * conversion back from an integer and the list of all values.
 */
using Acheron;
using System;
using System.Collections.Generic;

namespace IxvoTia
{
	public static class StatusFilterActivity
	{
		extension(StatusFilter filter)
		{
			public int rawValue => (int)filter;

			// Every filter other than all is titled Scheduled.
			public string title => filter == StatusFilter.all ? "All".localized : "Scheduled".localized;
		}

		extension(StatusFilter)
		{
			public static StatusFilter? from(int rawValue)
			{
				// An integer matching no defined StatusFilter value yields null.
				return Enum.IsDefined((StatusFilter)rawValue) ? (StatusFilter)rawValue : (StatusFilter?)null;
			}

			public static IReadOnlyList<StatusFilter> allCases => Enum.GetValues<StatusFilter>();
		}
	}
}
