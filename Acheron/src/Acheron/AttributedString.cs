/*
 * Keeps text as an ordered list of runs, each a string with its TextAttributes, and builds the
 * full string lazily. Every edit first calls split to cut runs at the range ends, so the range
 * covers whole runs, then removes, inserts or restyles those runs. Methods that change text clear
 * the cached string. size renders the content into a per-thread RichTextBlock through
 * AttributedRenderer and measures it.
 */
namespace Acheron;

using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml.Documents;

public class AttributedString {
	public AttributedString() { }

	public AttributedString(string text, TextAttributes attributes) {
		// Empty text adds no run, and split never cuts at a run's edge, so no run is ever empty.
		if (text.Length > 0)
			this.parts.Add(new Run(text, attributes));
	}

	string cached;
	/// <summary>
	/// The cache is null after any text change, so the next read rebuilds the string.
	/// </summary>
	public string @string => this.cached ??= string.Concat(this.parts.Select(run => run.text));

	public int length => this.@string.Length;

	/// <summary>
	/// The copy gets its own list, so later edits to either string leave the other unchanged.
	/// </summary>
	public AttributedString copy() {
		var other = new AttributedString();
		other.parts.AddRange(this.parts);
		return other;
	}

	/// <summary>
	/// Each set foreground, background and attachment tint goes through resolve; unset colors stay
	/// null.
	/// </summary>
	public AttributedString recolored(Func<Color, Color> resolve) {
		var other = new AttributedString();
		foreach (var run in this.parts) {
			var attributes = run.attributes;
			other.parts.Add(run with {
				attributes = attributes with {
					color = attributes.color.HasValue ? resolve(attributes.color.Value) : null,
					background = attributes.background.HasValue ? resolve(attributes.background.Value) : null,
					attachment = attributes.attachment != null && attributes.attachment.tint.HasValue ? attributes.attachment with {
						tint = resolve(attributes.attachment.tint.Value)
					} : attributes.attachment
				}
			});
		}
		return other;
	}

	public void append(AttributedString other) {
		this.parts.AddRange(other.parts);
		this.cached = null;
	}

	public void append(string text, TextAttributes attributes) {
		if (text.Length == 0)
			return;
		this.parts.Add(new Run(text, attributes));
		this.cached = null;
	}

	/// <summary>
	/// Example: runs "ab","cde", at 3 gives offset 2 and 3 &lt; 5, so the second run. Past the end
	/// it falls back to the last run, or to default attributes when empty.
	/// </summary>
	public TextAttributes attributes(int at) {
		var offset = 0;
		foreach (var run in this.parts) {
			if (at < offset + run.text.Length)
				return run.attributes;
			offset += run.text.Length;
		}
		return this.parts.Count > 0 ? this.parts[^1].attributes : new TextAttributes();
	}

	/// <summary>
	/// Each run is clipped to the range and empty overlaps are dropped. Example: runs "ab","cde",
	/// runs(1,3) gives (1,1,first) and (2,2,second).
	/// </summary>
	public List<(int location, int length, TextAttributes attributes)> runs(int location, int length) {
		var result = new List<(int location, int length, TextAttributes attributes)>();
		var offset = 0;
		var end = location + length;
		foreach (var run in this.parts) {
			var runEnd = offset + run.text.Length;
			var start = Math.Max(offset, location);
			var stop = Math.Min(runEnd, end);
			if (stop > start)
				result.Add((start, stop - start, run.attributes));
			offset = runEnd;
			if (offset >= end)
				break;
		}
		return result;
	}

	public List<(int location, int length, TextAttributes attributes)> runs() => this.runs(0, this.length);

	public void replaceCharacters(int location, int length, string with) {
		// For a pure insertion the text takes the style of the character before it, so typing
		// continues the preceding style.
		var attributes = length > 0 ? this.attributes(location) : this.attributes(Math.Max(0, location - 1));
		// Start is split before end, because a split inserts a run and would shift an index taken
		// earlier.
		var start = this.split(location);
		var end = this.split(location + length);
		this.parts.RemoveRange(start, end - start);
		if (with.Length > 0)
			this.parts.Insert(start, new Run(with, attributes));
		this.cached = null;
	}

	public void deleteCharacters(int location, int length) => this.replaceCharacters(location, length, "");

	/// <summary>
	/// Only styling changes here, so the cached string stays valid.
	/// </summary>
	public void update(int location, int length, Func<TextAttributes, TextAttributes> change) {
		var start = this.split(location);
		var end = this.split(location + length);
		for (var i = start; i < end; i++)
			this.parts[i] = this.parts[i] with { attributes = change(this.parts[i].attributes) };
	}

	public void update(Func<TextAttributes, TextAttributes> change) => this.update(0, this.length, change);

	/// <summary>
	/// Replacing one char with another keeps every run's length, so offsets are unchanged.
	/// </summary>
	public void replaceOccurrences(char of, char with) {
		for (var i = 0; i < this.parts.Count; i++)
			this.parts[i] = this.parts[i] with { text = this.parts[i].text.Replace(of, with) };
		this.cached = null;
	}

	/// <summary>
	/// Returns the index of the run that starts at the offset. Example: "abc" split at 1 becomes
	/// "a","bc" and returns 1. Past the end it returns Count.
	/// </summary>
	int split(int at) {
		var offset = 0;
		for (var i = 0; i < this.parts.Count; i++) {
			var run = this.parts[i];
			if (offset == at)
				return i;
			if (at < offset + run.text.Length) {
				var cut = at - offset;
				this.parts[i] = run with { text = run.text[..cut] };
				this.parts.Insert(i + 1, run with { text = run.text[cut..] });
				return i + 1;
			}
			offset += run.text.Length;
		}
		return this.parts.Count;
	}

	record Run(string text, TextAttributes attributes);

	readonly List<Run> parts = [];

	// Per-thread, so measuring never touches a block that another thread is using.
	[ThreadStatic] static RichTextBlock measureBlock;
	/// <summary>
	/// Created on first use and reused by every measurement on that thread.
	/// </summary>
	static RichTextBlock measurer => measureBlock ??= new RichTextBlock();

	/// <summary>
	/// Width is kept at least 1 and height is unbounded, and the desired size is rounded up.
	/// </summary>
	public Size size(double width, int maxLines = 0) {
		var block = measurer;
		AttributedRenderer.build(this, block);
		AttributedRenderer.configure(block, maxLines);
		block.Measure(new Size(Math.Max(1, width), double.PositiveInfinity));
		return Pen.snapSlack(new Size(Math.Ceiling(block.DesiredSize.Width), Math.Ceiling(block.DesiredSize.Height)));
	}
}
