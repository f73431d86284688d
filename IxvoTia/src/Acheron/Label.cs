using SkiaSharp;
using Windows.UI;

namespace Acheron
{
	/// <summary>
	/// Special label view for rendering overlays with text.
	/// </summary>
	public class Label: UIView
	{
		#region Shared Properties

		/// <summary>
		/// The pen to use for rendering.
		/// </summary>
		public Pen pen = new Pen(Color.FromArgb(0xff, 0xff, 0xff, 0xff), 2.0);
		#endregion // Shared Properties

		#region Public Properties

		/// <summary>
		/// The text to render.
		/// </summary>
		public string text = "";

		/// <summary>
		/// The number of lines to clamp the layout.
		/// </summary>
		public int numberOfLines = 0;

		/// <summary>
		/// The vertical alignment.
		/// </summary>
		public VerticalPlacement verticalAlignment = VerticalPlacement.TOP;

		#endregion // Public Properties

		#region Internal Types

		/// <summary>
		/// Types of vertical placement.
		/// </summary>
		public enum VerticalPlacement
		{
			/// <summary>
			/// TOP is the first member and so has value zero, which makes it both the field's
			/// initial value and what default(VerticalPlacement) yields.
			/// </summary>
			TOP,
			/// <summary>
			/// CENTER places the text midway between the top and bottom edges.
			/// </summary>
			CENTER,
			BOTTOM
		}

		#endregion // Internal Types
	}
}
