/*
 * Internal log categories that separate informational entries from error entries.
 */
namespace pilot_agent.Traces
{
    internal enum LogType
    {
        Info,
        Error
    }
}
