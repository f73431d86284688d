/*
 * Loads server cards, hands them back on the main queue, and keeps cardsFlow as the indexed cards
 * sorted newest first by raw.createdAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	public class ServerCardsObserver : Observer<ServerCard>
	{
		public readonly Published<List<ServerCard>> cardsFlow = new(new());

		public List<ServerCard> cards {
			get => cardsFlow.value;
			private set => cardsFlow.value = value;
		}

		public override void initialLoad (Action<List<ServerCard>> complete)
		{
			DaltaliaAPI.fetchCards((List<CardStruct> raws) => {
				var cards = raws.Select(raw => new ServerCard(raw)).ToList();
				DispatchQueue.main.async(() => {
					complete (cards);
				});
			});
		}

		public override void onIndexLoaded ()
		{
			cards = index.Values.OrderByDescending(card => card.raw.createdAt).ToList();
		}

		/// <summary>
		/// Removing an id that is not indexed changes nothing, but cards is still rebuilt and
		/// republished. The rebuild runs even when the index becomes empty.
		/// </summary>
		public void remove (string id)
		{
			index.Remove(id);
			onIndexLoaded ();
		}
	}
}
