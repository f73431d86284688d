using Acheron;
using Uno.Foundation.XamlGen;
using Windows.UI.Text;

namespace IxvoTia
{
	public sealed partial class ChatView
	{
		public ChatView ()
		{
			// InitializeComponent builds the tree declared in the paired markup, so named elements
			// are null until it has run.
			this.InitializeComponent ();
		}
	}
}
