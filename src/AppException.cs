/*
 * A plain exception type that carries only a message to its base.
 */
using System;

public sealed class AppException : Exception
{
    public AppException(string message) : base(message)
    {
    }
}
