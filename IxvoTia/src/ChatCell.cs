namespace IxvoTia;

/// <summary>
/// A transparent cell containing the content view that subclasses add to.
/// </summary>
public class ChatCell : AEView
{
	public readonly AEView contentView;

	public ChatCell()
	{
		this.contentView = new AEView { Background = null };
		// Both the cell and its content view have no background, so whatever lies behind shows
		// through.
		this.Background = null;
		this.addSubview(contentView);
	}

	public virtual void prepareForReuse()
	{
	}

	public override void layoutSubviews()
	{
		// The content view always fills the whole cell.
		this.contentView.topLeft(0, 0, this.width, this.height);
	}
}
