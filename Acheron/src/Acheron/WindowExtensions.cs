/*
 * Gives a Window a SetWindowIcon extension call that does nothing and is hidden from editor
 * completion lists.
 */
using Microsoft.UI.Xaml;
namespace Acheron
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public static class WindowExtensions
	{
		/// <summary>Does nothing.</summary>
		public static void SetWindowIcon(this Window window) { }
	}
}
