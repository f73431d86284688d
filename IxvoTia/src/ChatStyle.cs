/*
 * Declares the ChatStyle class, which has no members, in the IxvoTia namespace.
 */
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.UI.Text;

#pragma warning disable CA2252

namespace IxvoTia
{
	public class ChatStyle
	{
	}
}
