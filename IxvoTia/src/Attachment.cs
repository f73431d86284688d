/*
 * Declares the Attachment class, which has no members, in the IxvoTia namespace.
 */
using System.Runtime.CompilerServices;

namespace IxvoTia
{
	public class Attachment
	{
	}
}
