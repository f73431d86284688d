namespace IxvoTia;

/// The quoted message a reply refers to.
public class ReplyContext
{
	public readonly AttributedString preview;

	/// <summary>
	/// Both values are fixed at construction.
	/// </summary>
	public readonly bool quotesUser;

	public ReplyContext(AttributedString preview, bool quotesUser)
	{
		this.preview = preview;
		this.quotesUser = quotesUser;
	}
}
