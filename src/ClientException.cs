/*
 * Exception type that carries only a message, handed straight to the base Exception.
 */
using System;

public sealed class ClientException : Exception
{
	public ClientException(string message)
		: base(message)
	{
	}
}
