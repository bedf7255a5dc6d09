using System;

public sealed class ClientException : Exception
{
	public ClientException(string text)
		: base(text)
	{
	}
}
