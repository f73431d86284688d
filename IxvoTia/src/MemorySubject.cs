/*
 * A closed set of what a memory belongs to, either a contact or an assistant id, built through the
 * two factory methods.
 */
namespace IxvoTia
{
	public abstract record MemorySubject
	{
		public sealed record ContactSubject(Contact person) : MemorySubject;
		public sealed record AssistantSubject(string id) : MemorySubject;

		public static MemorySubject contact(Contact contact) => new ContactSubject(contact);
		public static MemorySubject assistant(string id) => new AssistantSubject(id);
	}
}
