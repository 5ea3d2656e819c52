using System.Collections.Generic;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Экспорт результатов валидации в отчет.
    /// </summary>
    public interface IReportExporter
    {
        /// <summary>
        /// Writes the whole report for results to outputPath. The Excel implementation throws on
        /// null results or a blank path.
        /// </summary>
        void Export(IEnumerable<ValidationResult> results, string outputPath);
    }
}
