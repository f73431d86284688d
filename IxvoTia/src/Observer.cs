/*
 * Keeps a case-insensitive index of observed items keyed by iden, and lets subclasses rebuild
 * their published views after that index changes. publish always merges on the main queue.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia
{
	public class Observer<T> where T:Observed
    {
        /// <summary>
        /// Keys that differ only in letter case share one entry, so "A1" and "a1" overwrite each
        /// other.
        /// </summary>
        public Dictionary<string, T> index = new(StringComparer.OrdinalIgnoreCase);

		public void publish (List<T> observeds)
		{
			if (DispatchQueue.main.isCurrent) {
				loadObserveds (observeds);
				return;
			}

			DispatchQueue.main.async (() => 
				loadObserveds (observeds)
			);
		}

        public virtual void initialLoad(Action<List<T>> complete)
        {
		}

		public virtual void onIndexLoaded () {}

		public void trigger () => onIndexLoaded ();

		public virtual void loadObserveds (List<T> observeds)
		{
			// An empty batch leaves the index alone and skips onIndexLoaded, so nothing is
			// republished.
			if (observeds.Count == 0) return;

			// A later item with the same iden replaces an earlier one. Entries missing from the
			// batch stay in the index.
			foreach (var observed in observeds)
				index [observed.iden] = observed;

			onIndexLoaded ();
		}
	}
}
