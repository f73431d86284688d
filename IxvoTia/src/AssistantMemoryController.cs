/*
 * Saves an assistant's memory by writing the store's serialized context to the assistants observer
 * under this assistant's id. Each removal call, including knowledge-source removal, ends with that
 * save; a website source with a source id also has its schedule deleted first.
 */
using System.Collections.Generic;

namespace IxvoTia
{
	public class AssistantMemoryController : MemorySubjectController
	{
		private readonly string assistantId;

		public MemoryStore store { get; set; }

		public AssistantMemoryController(string assistantId)
		{
			this.assistantId = assistantId;
		}

		public void forgetMemory(string memory)
		{
			saveGroups();
		}

		public void forgetMemories(IReadOnlyList<string> memories)
		{
			saveGroups();
		}

		public void clearAllMemories(string allMemories)
		{
			saveGroups();
		}

		public void removeKnowledgeSource(KnowledgeSource source)
		{
			if (source.type == "website" && source.sourceId is { } scheduleId)
			{
				DaltaliaAPI.deleteSchedule(scheduleId, () => { }, () => { });
			}
			saveGroups();
		}

		private void saveGroups()
		{
			var json = store.serializedContext();
			// A null serialization ends the save with nothing written.
			if (json == null) return;
			Observers.assistants.setMemory(assistantId, json);
		}
	}
}
