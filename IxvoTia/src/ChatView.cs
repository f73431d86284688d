using Acheron;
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

		// The paired markup is not part of this build, so there is no generated tree to build.
		partial void InitializeComponent ();
	}
}
