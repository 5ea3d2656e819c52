/*
 * Holds one read-only record of a failed rule check. The constructor requires rule id, name,
 * category and description and throws ArgumentNullException if any is null. Severity defaults to
 * Error, and details, expected and actual values are optional. ToString gives a one-line summary.
 */
using System;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Нарушение правила (violation)
    /// </summary>
    public class RuleViolation
    {
        /// <summary>ID правила (CONNECTOR_something, PARAM_PROJECT_CODE, etc.)</summary>
        public string RuleId { get; }

        /// <summary>Название правила для отображения</summary>
        public string RuleName { get; }

        /// <summary>Категория правила: Connectors, Parameters, Geometry, FileLimits, DetailTypes</summary>
        public string Category { get; }

        /// <summary>Описание нарушения</summary>
        public string Description { get; }

        /// <summary>Деталь нарушения (например, какой параметр отсутствует)</summary>
        public string Details { get; }

        /// <summary>Серьезность нарушения</summary>
        public ViolationSeverity Severity { get; }

        /// <summary>Ожидаемое значение (опционально)</summary>
        public string ExpectedValue { get; }

        /// <summary>Фактическое значение (опционально)</summary>
        public string ActualValue { get; }

        public RuleViolation(
            string ruleId,
            string ruleName,
            string category,
            string description,
            ViolationSeverity severity = ViolationSeverity.Error,
            string details = null,
            string expectedValue = null,
            string actualValue = null)
        {
            RuleId = ruleId ?? throw new ArgumentNullException(nameof(ruleId));
            RuleName = ruleName ?? throw new ArgumentNullException(nameof(ruleName));
            Category = category ?? throw new ArgumentNullException(nameof(category));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            // Severity alone decides where ValidationResult.AddViolation files the record: Warning
            // goes to Warnings and any other value goes to Violations.
            Severity = severity;
            Details = details;
            ExpectedValue = expectedValue;
            ActualValue = actualValue;
        }

        public override string ToString()
        {
            // For example, id PARAM_X with description "Missing" and details "Code" gives
            // "[PARAM_X] Missing - Code". Null or empty details leave only the bracketed id and
            // the description.
            string result = $"[{RuleId}] {Description}";
            if (!string.IsNullOrEmpty(Details))
                result += $" - {Details}";
            return result;
        }
    }
}
