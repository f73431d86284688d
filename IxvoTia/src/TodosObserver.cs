using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia
{
	public class TodosObserver : Observer<TodoItem>
	{
		public readonly Published<List<TodoItem>> todosFlow = new(new());

		public List<TodoItem> todos {
			get => todosFlow.value;
			private set => todosFlow.value = value;
		}

		public override void initialLoad (Action<List<TodoItem>> complete)
		{
			DaltaliaAPI.fetchTodos((List<TodoStruct> raws) => {
				var todos = raws.Select(raw => new TodoItem(raw)).ToList();
				DispatchQueue.main.async(() => {
					complete (todos);
				});
			});
		}

		public override void onIndexLoaded ()
		{
			todos = index.Values.OrderByDescending(todo => todo.updatedAt).ToList();
		}

		/// <summary>
		/// Uses the current date, so the key rolls over at midnight, for example "2024-03-09"
		/// becomes "2024-03-10".
		/// </summary>
		public static string todayKey =>
			(new Date()).format("yyyy-MM-dd");

		// Items docketed for a specific date (yyyy-MM-dd), ordered by
		// docket rank.
		public List<TodoItem> docket(string date) =>
			todos.Where(todo => todo.docketDate == date && !todo.isDropped)
				.OrderBy(todo => todo.docketRank)
				.ToList();

		public List<TodoItem> todaysDocket() => docket(todayKey);

		public void setStatusLocally(string id, string status)
		{
			var todo = index.GetValueOrDefault(id);
			if (todo != null) todo.raw.status = status;
		}

		/// <summary>
		/// Returns null when the id is not in the index.
		/// </summary>
		public string status(string id) => index.GetValueOrDefault(id)?.status;
	}
}
