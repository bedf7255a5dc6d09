/// <summary>
/// Severity of a log line, lowest first; LoggingService drops lines below its minimum level.
/// </summary>
internal enum LogLevel
{
    Diagnostic,
    Info,
    Warning,
    Error,
    Emergency
}
