using Microsoft.Extensions.Logging;

namespace PriraTor.Tests
{
    /// <summary>
    /// Keeps the level and message of each log call, for the rules about what gets logged.
    /// </summary>
    public class RecordingLogger : ILogger
    {
        public List<(LogLevel Level, string Message)> Entries { get; } = new();

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel log_level) => true;

        public void Log<TState>(LogLevel log_level, EventId event_id, TState state, Exception exception, Func<TState, Exception, string> formatter)
            => Entries.Add((log_level, formatter(state, exception)));
    }
}
