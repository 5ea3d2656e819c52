/*
 * Writes each log entry both to an in-memory buffer of the newest 100 entries, which GetRecentLogs
 * reads, and to a text file under the user's application-data folder. Info, Warning, Error and
 * Action all go through Log. Log does both writes under one lock, so buffer updates, rotations and
 * appends from different threads do not interleave. Before each append, a file that has reached 1
 * MB is rotated, and up to five numbered older files are kept. File and directory errors are
 * swallowed so they do not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Реализация сервиса логирования с ротацией файлов.
    /// </summary>
    public class LogService : ILogService
    {
        private const int MaxLogFiles = 5;
        /// <summary>
        /// This is the rotation threshold: 1024 * 1024 = 1,048,576 bytes. A file at or above this
        /// size is rotated before the next write.
        /// </summary>
        private const long MaxFileSizeBytes = 1024 * 1024; // 1 MB
        private const string LogFileName = "familiesinfo.log";
        /// <summary>
        /// This caps _recentLogs: adding the 101st entry drops the oldest one.
        /// </summary>
        private const int MaxRecentLogs = 100;

        private readonly string _logDirectory;
        private readonly string _logFilePath;
        private readonly object _lockObject = new object();
        private readonly List<LogEntry> _recentLogs = new List<LogEntry>();

        public LogService()
        {
            _logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "FamiliesInfo",
                "logs");

            // The directory is created before any write so File.AppendAllText has somewhere to
            // write. If creation fails, the error is ignored and later writes fail silently inside
            // Log.
            EnsureLogDirectoryExists();
            _logFilePath = Path.Combine(_logDirectory, LogFileName);
        }

        public void Info(string message)
        {
            Log("INFO", message);
        }

        public void Warning(string message)
        {
            Log("WARN", message);
        }

        public void Error(string message, Exception ex = null)
        {
            // Exception details are also put into Message, because LogEntry.ToString prints only
            // Message, so this is how they reach the file. The full ex.ToString() is kept
            // separately in Exception for the in-memory buffer.
            string fullMessage = ex != null 
                ? $"{message}\n{ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}" 
                : message;
            Log("ERROR", fullMessage, ex?.ToString());
        }

        public void Action(string action)
        {
            Log("ACTION", action);
        }

        /// <summary>
        /// Возвращает последние записи лога для отображения в UI.
        /// </summary>
        public IEnumerable<LogEntry> GetRecentLogs(int count)
        {
            lock (_lockObject)
            {
                // Returns a copy of the newest entries, oldest first. With 100 buffered and count
                // 10, Skip(90) keeps the last 10. A count above the buffer size returns
                // everything.
                return _recentLogs.Skip(Math.Max(0, _recentLogs.Count - count)).ToList();
            }
        }

        private void Log(string level, string message, string exception = null)
        {
            var entry = new LogEntry
            {
                Timestamp = DateTime.Now,
                Level = level,
                Message = message,
                Exception = exception
            };

            lock (_lockObject)
            {
                // Добавляем в буфер для UI
                _recentLogs.Add(entry);
                if (_recentLogs.Count > MaxRecentLogs)
                    _recentLogs.RemoveAt(0);

                // Записываем в файл
                try
                {
                    // The size check runs before this append, so the live file can grow past 1 MB
                    // by one entry before it is rotated.
                    RotateIfNeeded();
                    File.AppendAllText(_logFilePath, entry.ToString() + Environment.NewLine);
                }
                catch
                {
                    // Игнорируем ошибки записи лога — не должны падать из-за логирования
                }
            }
        }

        private void EnsureLogDirectoryExists()
        {
            try
            {
                if (!Directory.Exists(_logDirectory))
                    Directory.CreateDirectory(_logDirectory);
            }
            catch
            {
                // Игнорируем ошибки создания директории
            }
        }

        private void RotateIfNeeded()
        {
            try
            {
                if (!File.Exists(_logFilePath))
                    return;

                var fileInfo = new FileInfo(_logFilePath);
                if (fileInfo.Length < MaxFileSizeBytes)
                    return;

                // Ротация: familiesinfo.5.log удаляется, .4 -> .5, ..., .1 -> .2, основной -> .1
                for (int i = MaxLogFiles - 1; i >= 1; i--)
                {
                    // Going from i = 4 down to 1 frees each slot before it is filled. First .5 is
                    // deleted and .4 moves to .5, then .3 moves to .4, and so on, so at most five
                    // rotated files remain.
                    string olderFile = GetRotatedLogPath(i);
                    string newerFile = GetRotatedLogPath(i + 1);

                    if (File.Exists(newerFile))
                        File.Delete(newerFile);

                    if (File.Exists(olderFile))
                        File.Move(olderFile, newerFile);
                }

                // Основной лог становится .1
                string rotatedPath = GetRotatedLogPath(1);
                if (File.Exists(rotatedPath))
                    File.Delete(rotatedPath);

                // The current file becomes .1, and the next append creates a fresh
                // familiesinfo.log.
                File.Move(_logFilePath, rotatedPath);
            }
            catch
            {
                // Игнорируем ошибки ротации
            }
        }

        private string GetRotatedLogPath(int index)
        {
            return Path.Combine(_logDirectory, $"familiesinfo.{index}.log");
        }
    }
}
