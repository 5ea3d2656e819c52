/*
 * Declares logging at info, warning and error levels, errors optionally with an exception, plus
 * user action entries.
 */
using System;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис логирования.
    /// </summary>
    public interface ILogService
    {
        void Info(string message);

        void Warning(string message);

        void Error(string message, Exception ex = null);

        void Action(string action);
    }
}
