/*
 * Exception carrying only a message; it adds no fields or behavior.
 */
using System;

namespace IxvoTia;

public sealed class WhatsAppHostException : Exception
{
	public WhatsAppHostException(string message) : base(message)
	{
	}
}
