using Acheron;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IxvoTia;

/* Runs list queries and builds sections for ActivityViewController (call history). */
public class ActivityController
{
	/* UI owner for empty state and table reloads. */
	public ActivityViewController vc;

	/* List data; section.rows match table rows in order. */
	public List<ActivitySection> sections = new();

	private string currentSearchQuery = "";
	private DispatchWorkItem searchDebounceWork;
	private string _searchText = "";
	private StatusFilter _statusFilter = StatusFilter.all;

	/* Sum of rows across all sections. */
	public int totalCount => sections.Sum(section => section.rows.Count);

	/* True when there are no rows for current search, status filter, and section layout. */
	public bool isEmpty => totalCount == 0;

	/* The call or schedule for the cell at the given indexPath. */
	public ActivityRow row(IndexPath indexPath) => sections[indexPath.section].rows[indexPath.row];

	/// <summary>
	/// Clearing the text cancels any pending debounce and rebuilds locally at once; any other text
	/// waits for the debounce before a server search.
	/// </summary>
	public string searchText
	{
		get => _searchText;
		set
		{
			_searchText = value;
			// An empty query also resets currentSearchQuery, which takes filterCalls out of
			// server-search mode.
			if (value.Length == 0)
			{
				searchDebounceWork?.cancel();
				currentSearchQuery = "";
				filterCalls();
			}
			else
			{
				debounceSearch(value);
			}
		}
	}

	public StatusFilter statusFilter
	{
		get => _statusFilter;
		set
		{
			_statusFilter = value;
			filterCalls();
		}
	}

	/* Debounces mid-session typing so we don't fire a request per keystroke. */
	private void debounceSearch(string query)
	{
		// Each keystroke cancels the previous pending item, so only the text left unchanged for
		// 0.35 seconds reaches the server.
		searchDebounceWork?.cancel();
		DispatchWorkItem workItem = new DispatchWorkItem(() => performServerSearch(query));
		searchDebounceWork = workItem;
		DispatchQueue.main.asyncAfter(0.35, workItem);
	}

	/* Asks the server to find calls in all of the user's history matching the search text. */
	private void performServerSearch(string query)
	{
		// Set before the request so that the reply check and filterCalls both see the newest
		// query.
		currentSearchQuery = query;
		DaltaliaAPI.searchCalls(query, results =>
		{
			DispatchQueue.main.async(() =>
			{
				// Replies that arrive after a newer search started, or after the text was cleared,
				// are discarded so an older query never overwrites newer results.
				if (currentSearchQuery != query) { return; } // Drop out-of-order responses
				applySearchResults(results);
			});
		});
	}

	/* Builds the search result sections that'll be applied to the tableview. */
	private void applySearchResults(List<ConversationStruct> results)
	{
		// Active calls come from the local index rather than the server reply, so live calls still
		// show in search results; they are filtered here with the same text match.
		List<CallDelegate> filtered = Observers.calls.calls
			.Where(call => Call.isActive(call) && callMatchesQuery(call, currentSearchQuery))
			.Cast<CallDelegate>().ToList();

		switch (statusFilter)
		{
			case StatusFilter.all:
				// Only finished calls are taken from the server results, which keeps live calls
				// from being listed twice.
				List<CallDelegate> completed = results
					.Where(raw => !Call.isActive(raw))
					.Select(raw => new Call(raw, false) as CallDelegate).ToList();
				sections = buildAllSections(filtered, completed);
				break;
			case StatusFilter.scheduled:
				List<CallDelegate> schedules = Observers.schedules.schedules
					.Where(schedule => schedule.isPhoneCall && callMatchesQuery(schedule, currentSearchQuery))
					.Cast<CallDelegate>().ToList();
				sections = schedules.Count > 0 ? new List<ActivitySection> { new ActivitySection(null, schedules.Select(ActivityRow.call).ToList()) } : new();
				break;
		}

		if (isEmpty)
		{
			// The "no results" text is set only when some data exists, so a search over an empty
			// history keeps the labels set before the search.
			bool hasData = statusFilter switch
			{
				StatusFilter.all => Observers.calls.calls.Any(call => !Call.isActive(call.raw)),
				_ => Observers.schedules.schedules.Any(schedule => schedule.isPhoneCall),
			};
			if (hasData)
			{
				vc.nothingLabel.text = "No results found.".localized;
				vc.emptyLabel.text = "Search came up empty.".localized;
			}
		}

		vc.reloadTableIfSafe();
		vc.updateEmptyState();
	}

	/// <summary>
	/// Rebuilds sections for the current tab and resets the empty-state texts; it is called on
	/// every filter change and when search is cleared.
	/// </summary>
	public void filterCalls()
	{
		// In server-search mode, all tab filtering is based on server results rather than the local index
		if (currentSearchQuery.Length > 0)
		{
			// Changing tabs while searching repeats the server query, because finished calls for
			// the search only come from the server.
			performServerSearch(currentSearchQuery);
			return;
		}

		List<CallDelegate> calls = Observers.calls.calls.Cast<CallDelegate>().ToList();
		List<CallDelegate> activeCalls = calls.Where(call => Call.isActive(call)).ToList();
		switch (statusFilter)
		{
			case StatusFilter.all:
				List<CallDelegate> completed = calls.Where(call => !Call.isActive(call)).ToList();
				sections = buildAllSections(activeCalls, completed);
				vc.nothingLabel.text = "Nothing here yet.".localized;
				vc.emptyLabel.text = "Your %@ will appear here.".localized.format("Calls".localized.ToLower(Localization.locale));
				break;
			case StatusFilter.scheduled:
				List<CallDelegate> schedules = Observers.schedules.schedules
					.Where(schedule => schedule.isPhoneCall)
					.Cast<CallDelegate>().ToList();
				sections = schedules.Count > 0 ? new List<ActivitySection> { new ActivitySection(null, schedules.Select(ActivityRow.call).ToList()) } : new();
				vc.nothingLabel.text = "Nothing here yet.".localized;
				vc.emptyLabel.text = "Your scheduled calls will appear here.".localized;
				break;
		}
		vc.reloadTableIfSafe();
		vc.updateEmptyState();
	}

	/* Switches to the appropriate sub-view for the tapped cell. */
	public void onActivityCellTapped(CallDelegate call)
	{
		vc.navigateTo(call);
	}

	public void onArchiveCallTapped(CallDelegate call)
	{
		string id = call.call_id;
		// Calls or schedules without an id cannot be sent to the server, so the tap is ignored.
		if (id == null) { return; }

		DaltaliaAPI.archiveCall(id, () =>
		{
			// The local copy is marked archived on success and onIndexLoaded is called so
			// observers refresh without a refetch.
			if (Observers.calls.index.GetValueOrDefault(id) is Call index) { index.raw = index.raw.withArchived(true); }
			Observers.calls.onIndexLoaded();
		}, () =>   // onFail
		{
			Log.print("onArchiveCallTapped::archiveCall failed");
		});
	}

	/* Deletes a call or schedule, handling both data structures (used when users swipe left on a cell). */
	public void onDeleteCallTapped(CallDelegate call)
	{
		string id = call.call_id;
		if (id == null) { return; }

		// Schedules and calls live in separate indexes with separate endpoints, so the concrete
		// type picks both.
		if (call is Schedule)
		{
			DaltaliaAPI.deleteSchedule(id, () =>  // onSuccess
			{
				Observers.schedules.index.Remove(id);
				Observers.schedules.onIndexLoaded();
			}, () =>
			{
				Log.print($"onDeleteCallTapped::deleteSchedule failed");
			});
		}
		else if (call is Call)
		{
			DaltaliaAPI.deleteCall(id, () =>  // onSuccess
			{
				Observers.calls.index.Remove(id);
				Observers.calls.onIndexLoaded();
			}, () =>  // onFail
			{
				Log.print($"onDeleteCallTapped::deleteCall failed");
			});
		}
	}

	/* Called when user wants to share a call via the share sheet (user swiped left on a cell). */
	public void onShareCallTapped(CallDelegate call)
	{
		Log.print($"onShareCallTapped");
	}

	/* Returns true if the call matches the search text (by contact, title, message, or phone number). */
	private static bool callMatchesQuery(CallDelegate call, string query)
	{
		if (query.Length == 0) { return true; }

		if (localizedContains(call.contact_name, query)) { return true; }
		if (localizedContains(call.title, query)) { return true; }
		if (localizedContains(call.message, query)) { return true; }

		// Number matching uses only the digits of the query, and needs at least four; for example
		// "(555) 12" gives "55512", while "a1b2" gives "12" and skips number matching.
		string query_digits = new string(query.Where(char.IsDigit).ToArray());
		if (query_digits.Length >= 4)
		{
			if (call.contactNumber?.Contains(query_digits) == true) { return true; }
		}
		return false;
	}

	private static bool localizedContains(string text, string query)
	{
		return text != null && Localization.locale.CompareInfo.IndexOf(text, query, CompareOptions.IgnoreCase) >= 0;
	}

	/* Builds sections typically shown on the all tab: one per active status, then a single
	 * completed section sorted most recent first. */
	private static List<ActivitySection> buildAllSections(List<CallDelegate> activeCalls, List<CallDelegate> otherCalls)
	{
		// The order of this list is the order of the active sections on screen; statuses not
		// listed get no section.
		List<(Call.Status status, string title)> activeSections = new()
		{
			(Call.Status.pending, "Pending".localized),
			(Call.Status.ringing, "Ringing".localized),
			(Call.Status.ongoing, "Ongoing".localized),
			(Call.Status.analyzing, "Analyzing".localized),
		};

		List<ActivitySection> sections = new();
		foreach ((Call.Status status, string title) in activeSections)
		{
			List<CallDelegate> matching = activeCalls.Where(call => call.status == status).ToList();
			if (matching.Count > 0) { sections.Add(new ActivitySection(title, matching.Select(ActivityRow.call).ToList())); }
		}

		// Finished rows are sorted newest first, whatever order the source used.
		List<ActivityRow> others = otherCalls.Select(ActivityRow.call).OrderByDescending(row => row.timestamp).ToList();
		// The "Completed" header is shown only when active sections come before it; a list of only
		// finished calls has no header.
		if (others.Count > 0) { sections.Add(new ActivitySection(sections.Count == 0 ? null : "Completed".localized, others)); }
		return sections;
	}
}
