/*
 * Removes memories about one contact through the API, then saves the memory store's serialized
 * context under the contact's phone number. Two flags keep saves in order: isUpdatingContext marks
 * a save in flight, and hasPendingContextSave folds any calls made meanwhile into one follow-up
 * save. A successful save with nothing pending refetches the contacts and publishes them on the
 * main queue.
 */
using Acheron;
using System.Linq;
using System.Collections.Generic;

namespace IxvoTia
{
	public class ContactDetailController : MemorySubjectController
	{

		private bool isUpdatingContext = false;
		private bool hasPendingContextSave = false;

		public MemoryStore store { get; set; }

		public ContactDetailViewController vc;

		public string contactPhoneNumber = "";

		public void forgetMemory(string memory)
		{
			DaltaliaAPI.forgetMemory(memory, () => { }, () => { });
			saveUpdatedContactContext();
		}

		public void forgetMemories(IReadOnlyList<string> memories)
		{
			if (memories.Count == 0) return;
			// All listed memories go out in one request, joined with ", ".
			DaltaliaAPI.forgetAllMemories(string.Join(", ", memories), () => { }, () => { });
			saveUpdatedContactContext();
		}

		public void clearAllMemories(string allMemories)
		{
			if (allMemories.Length > 0)
			{
				DaltaliaAPI.forgetAllMemories(allMemories, () => { }, () => { });
			}
			saveUpdatedContactContext();
		}

		public void removeKnowledgeSource(KnowledgeSource source)
		{
			if (source.type == "website" && source.sourceId is { } scheduleId)
			{
				DaltaliaAPI.deleteSchedule(scheduleId, () => { }, () => { });
			}
			saveUpdatedContactContext();
		}

		/// <summary>
		/// Only one save runs at a time; a call made while one is pending is held and runs once it
		/// finishes.
		/// </summary>
		void saveUpdatedContactContext()
		{
			if (isUpdatingContext) {
				hasPendingContextSave = true;
				return;
			}

			isUpdatingContext = true;

			var jsonString = store.serializedContext();

			if (jsonString == null) {
				// The flag is cleared here so that a null serialization does not block every later
				// save.
				isUpdatingContext = false;
				return;
			}

			// The number is captured once, so retries of this save go to the same contact even if
			// the field changes.
			var phoneNumber = contactPhoneNumber;
			var attempts = 0;
			void setContext()
			{
				DaltaliaAPI.setContactContext(phoneNumber, jsonString, delegate
				{
					isUpdatingContext = false;
					if (hasPendingContextSave) {
						hasPendingContextSave = false;
						saveUpdatedContactContext();
						return;
					}
					refetchContacts();
				}, delegate
				{
					// There are at most three sends in total: failures bring attempts to 1 and 2
					// and each resends, and the third failure gives up.
					attempts += 1;
					if (attempts < 3)
					{
						setContext();
					}
					else
					{
						// After giving up, the refetch is skipped, but a save queued meanwhile
						// still runs.
						isUpdatingContext = false;
						if (hasPendingContextSave) {
							hasPendingContextSave = false;
							saveUpdatedContactContext();
						}
					}
				});
			}
			setContext();
		}

		public void refetchContacts()
		{
			DaltaliaAPI.fetchContacts(delegate (System.Collections.Generic.List<ContactStruct> raws)
			{
				DispatchQueue.main.async(delegate
				{
					Observers.contacts.publish(raws.Select(raw => new Contact(raw)).ToList());
				});
			});
		}
	}
}
