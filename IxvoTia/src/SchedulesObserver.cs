/*
 * Fetches the first page of schedules as Schedule objects, and republishes the merged index as a
 * list sorted newest first by raw.createdAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	public class SchedulesObserver : Observer<Schedule>
	{
		public readonly Published<List<Schedule>> schedulesFlow = new(new());
		public int pageNo;

		public List<Schedule> schedules {
			get => schedulesFlow.value;
			private set => schedulesFlow.value = value;
		}

		public override void initialLoad (Action<List<Schedule>> complete)
		{
			// The page counter restarts at 0 on each initial load. It is bumped on the main queue
			// only after the fetch returns, so it reads 1 once the first page has arrived.
			pageNo = 0;
			DaltaliaAPI.fetchSchedules(pageNo, (List<ScheduleStruct> raws) => {
				var schedules = raws.Select(raw => new Schedule(raw)).ToList();

				DispatchQueue.main.async(() => {
					pageNo += 1;
					complete (schedules);
				});
			});
		}

		public override void onIndexLoaded ()
		{
			// Rebuilds the whole list from the index on each change, rather than patching it.
			schedules = index.Values.OrderByDescending(schedule => schedule.raw.createdAt).ToList();
		}
	}
}
