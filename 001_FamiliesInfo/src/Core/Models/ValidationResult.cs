using System;
using System.Collections.Generic;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Результат валидации семейства
    /// </summary>
    public class ValidationResult
    {
        /// <summary>Валидируемое семейство</summary>
        public FamilyInfo Family { get; }

        /// <summary>Статус валидации</summary>
        public ValidationStatus Status { get; private set; }

        /// <summary>Список нарушений правил (errors)</summary>
        public List<RuleViolation> Violations { get; } = new();

        /// <summary>Список предупреждений (warnings)</summary>
        public List<RuleViolation> Warnings { get; } = new();

        /// <summary>Время валидации</summary>
        public DateTime ValidationTime { get; }

        /// <summary>Сообщение об ошибке (если валидация не выполнилась)</summary>
        public string ErrorMessage { get; private set; }

        // === Computed Properties ===

        /// <summary>Количество нарушений</summary>
        public int ViolationCount => Violations.Count;

        /// <summary>Количество предупреждений</summary>
        public int WarningCount => Warnings.Count;

        /// <summary>Валидно ли семейство (статус Valid)</summary>
        public bool IsValid => Status == ValidationStatus.Valid;

        /// <summary>Есть ли предупреждения</summary>
        public bool HasWarnings => Warnings.Count > 0;

        // === Конструктор ===

        public ValidationResult(FamilyInfo family)
        {
            Family = family ?? throw new ArgumentNullException(nameof(family));
            ValidationTime = DateTime.Now;
            // Status stays Pending until a violation is added or MarkAsValid or MarkAsError is
            // called. ValidationTime records construction, not completion.
            Status = ValidationStatus.Pending;
        }

        // === Методы ===

        /// <summary>Добавить нарушение правила</summary>
        public void AddViolation(RuleViolation violation)
        {
            // Null violations are ignored without error.
            if (violation == null)
                return;

            // Only Warning goes to Warnings; every other severity counts as a violation.
            if (violation.Severity == ViolationSeverity.Warning)
                Warnings.Add(violation);
            else
                Violations.Add(violation);

            UpdateStatus();
        }

        /// <summary>Добавить множество нарушений</summary>
        public void AddViolations(IEnumerable<RuleViolation> violations)
        {
            // A null sequence throws here; null items inside it are skipped.
            foreach (var violation in violations)
                AddViolation(violation);
        }

        /// <summary>Отметить как валидное</summary>
        public void MarkAsValid()
        {
            // This does nothing once anything has been recorded, so Invalid or ValidWithWarnings
            // is kept.
            if (Violations.Count == 0 && Warnings.Count == 0)
                Status = ValidationStatus.Valid;
        }

        /// <summary>Отметить как ошибка (не смогли провалидировать)</summary>
        public void MarkAsError(string errorMessage)
        {
            // A later AddViolation replaces Error with Invalid or ValidWithWarnings but leaves
            // ErrorMessage set.
            Status = ValidationStatus.Error;
            ErrorMessage = errorMessage;
        }

        /// <summary>Обновить статус на основе нарушений и предупреждений</summary>
        private void UpdateStatus()
        {
            // Violations take precedence over warnings. With both lists empty, the status is left
            // unchanged.
            if (Violations.Count > 0)
                Status = ValidationStatus.Invalid;
            else if (Warnings.Count > 0)
                Status = ValidationStatus.ValidWithWarnings;
        }
    }
}
