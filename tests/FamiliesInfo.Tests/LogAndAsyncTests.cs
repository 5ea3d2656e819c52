/*
 * Checks the log service and the asynchronous validation service taken from the fixture's
 * container. The log tests read familiesinfo.log in the "logs" subfolder of the settings folder.
 * They check the line format, rotation once the file reaches a megabyte, and the in-memory list of
 * recent entries. The validation tests pass one callback for each result and one for completion.
 * They read what was collected as soon as the call returns, so they expect the returned task to be
 * finished already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Журнал familiesinfo.log и проверка через ExternalEvent Revit.</summary>
    public class LogAndAsyncTests : FamilyFixture
    {
        private string LogFolder => Path.Combine(SettingsFolder, "logs");

        [Fact]
        public void Log_WritesLevelAndTimeLines_KeepsRecentEntries()
        {
            // Cast to the concrete LogService because GetRecentLogs is only called on that type
            // here.
            var log = (LogService)Services.GetRequiredService<ILogService>();

            log.Info("первая");
            log.Warning("вторая");
            // An error with an exception is expected to take two lines: the level line, then the
            // exception type and message on their own. That is why lines[3] has no timestamp or
            // level.
            log.Error("третья", new InvalidOperationException("сбой"));
            log.Action("четвёртая");

            var lines = File.ReadAllLines(Path.Combine(LogFolder, "familiesinfo.log"));
            Assert.Matches(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] \[INFO\] первая$", lines[0]);
            Assert.EndsWith("[WARN] вторая", lines[1]);
            Assert.EndsWith("[ERROR] третья", lines[2]);
            Assert.Equal("InvalidOperationException: сбой", lines[3]);
            // Contains is used instead of an index because the action line comes after the extra
            // exception line.
            Assert.Contains(lines, l => l.EndsWith("[ACTION] четвёртая"));
            // GetRecentLogs(2) is expected to return the last two entries, oldest first. The
            // exception line is not an entry of its own, so ERROR comes directly before ACTION.
            Assert.Equal(new[] { "ERROR", "ACTION" }, log.GetRecentLogs(2).Select(e => e.Level));
        }

        [Fact]
        public void Log_RotatesPastOneMegabyte()
        {
            Directory.CreateDirectory(LogFolder);
            var current = Path.Combine(LogFolder, "familiesinfo.log");
            // A current file of exactly 1024*1024 bytes is enough to trigger rotation on the next
            // write.
            File.WriteAllText(current, new string('x', 1024 * 1024));
            File.WriteAllText(Path.Combine(LogFolder, "familiesinfo.1.log"), "старый");

            new LogService().Info("после ротации");

            // Rotation shifts every file up by one. The full current log becomes .1 with its size
            // unchanged, the old .1 becomes .2, and the new entry starts a fresh current file with
            // a single line.
            Assert.Equal(1024 * 1024, new FileInfo(Path.Combine(LogFolder, "familiesinfo.1.log")).Length);
            Assert.Equal("старый", File.ReadAllText(Path.Combine(LogFolder, "familiesinfo.2.log")));
            Assert.EndsWith("[INFO] после ротации", File.ReadAllLines(current).Single());
        }

        [Fact]
        public void AsyncValidation_ReportsEachFileThenCompletes()
        {
            var files = new[]
            {
                Write(Families.AirTerminalFile, Families.AirTerminal().ToJsonString()),
                Write("Р1_ВЗР_Решетка.rfa", "не семейство")
            };
            var results = new List<ValidationResult>();
            var completed = 0;

            // The task is not awaited; the assertions below depend on ValidateAsync completing
            // synchronously here.
            var task = Services.GetRequiredService<IAsyncValidationService>()
                .ValidateAsync(files, results.Add, () => completed++, CancellationToken.None);

            Assert.True(task.IsCompleted);
            Assert.Equal(1, completed);
            // Results arrive in input order. The JSON family is Valid, and the plain-text file
            // gives an Error result instead of an exception.
            Assert.Equal(new[] { ValidationStatus.Valid, ValidationStatus.Error }, results.Select(r => r.Status).ToArray());
        }

        [Fact]
        public void AsyncValidation_CancelStopsEarly()
        {
            var file = Write(Families.AirTerminalFile, Families.AirTerminal().ToJsonString());
            var service = Services.GetRequiredService<IAsyncValidationService>();
            var cancelled = new CancellationTokenSource();
            // The token is cancelled before the call, so no file is reported but the completion
            // callback still runs.
            cancelled.Cancel();
            using var cancelAfterFirst = new CancellationTokenSource();
            var before = new List<ValidationResult>();
            var after = new List<ValidationResult>();
            var completed = 0;

            service.ValidateAsync(new[] { file, file }, before.Add, () => completed++, cancelled.Token);
            // The result callback cancels its own token after the first result, so only one of the
            // three files is reported. Each call runs completion once, giving two in all.
            service.ValidateAsync(new[] { file, file, file }, r => { after.Add(r); cancelAfterFirst.Cancel(); }, () => completed++, cancelAfterFirst.Token);

            Assert.Empty(before);
            Assert.Single(after);
            Assert.Equal(2, completed);
        }
    }
}
