using System;
using System.Collections.Generic;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Presentation model для правила регламента (UI binding)
    /// </summary>
    public class RuleDefinition
    {
        /// <summary>ID правила для связи с RuleViolation.RuleId</summary>
        public string RuleId { get; }

        /// <summary>Категория правила (Connectors, Parameters, DetailTypes)</summary>
        public string Category { get; }

        /// <summary>Имя параметра (если применимо)</summary>
        public string ParameterName { get; }

        /// <summary>Описание правила</summary>
        public string Description { get; }

        /// <summary>Применимые дисциплины ("All" или конкретные)</summary>
        public List<string> ApplicableDivisions { get; }

        /// <summary>Severity по умолчанию (Error, Warning)</summary>
        public string Severity { get; }

        /// <summary>Реализовано в коде даже если отключено в JSON?</summary>
        public bool IsImplemented { get; }

        /// <summary>
        /// Конструктор для создания правила
        /// </summary>
        public RuleDefinition(
            string ruleId,
            string category,
            string description,
            List<string> applicableDivisions,
            string severity,
            bool isImplemented,
            string parameterName = null)
        {
            // Every argument except parameterName must be non-null and throws otherwise. Empty
            // strings are accepted. The list is kept by reference, so later changes by the caller
            // show up in ApplicableDivisions and in ToString.
            RuleId = ruleId ?? throw new ArgumentNullException(nameof(ruleId));
            Category = category ?? throw new ArgumentNullException(nameof(category));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            ApplicableDivisions = applicableDivisions ?? throw new ArgumentNullException(nameof(applicableDivisions));
            Severity = severity ?? throw new ArgumentNullException(nameof(severity));
            IsImplemented = isImplemented;
            ParameterName = parameterName;
        }

        public override string ToString()
        {
            string divisionsStr = string.Join(", ", ApplicableDivisions);
            // Both null and empty ParameterName drop the bracketed part. For example, "R1",
            // "Desc", "P", "Error", ["All"] gives "[R1] Desc (P) - Error - All".
            string paramStr = !string.IsNullOrEmpty(ParameterName) ? $" ({ParameterName})" : string.Empty;
            return $"[{RuleId}] {Description}{paramStr} - {Severity} - {divisionsStr}";
        }
    }
}
