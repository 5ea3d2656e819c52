/*
 * Holds one log record; ToString formats timestamp, level and message into the line written to the
 * log file, leaving out the Exception text.
 */
using System;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Запись лога.
    /// </summary>
    public class LogEntry
    {
        public DateTime Timestamp { get; set; }

        public string Exception { get; set; }

        public string Level { get; set; } = "INFO";

        public string Message { get; set; } = string.Empty;

        public override string ToString()
        {
            return $"[{Timestamp:yyyy-MM-dd HH:mm:ss}] [{Level}] {Message}";
        }
    }
}
