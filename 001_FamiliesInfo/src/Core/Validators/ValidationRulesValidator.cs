/*
 * Checks rule configuration and returns readable error messages instead of throwing; an empty list
 * means no problem was found. Every rule gets the common ID, name and category checks. Connector
 * rules also get count-range checks, and file limit rules get threshold checks. One ID set is
 * shared across all four lists, so IDs must be unique across rule types, not just within one type.
 */
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор производных правил валидации.
    /// Проверяет корректность конфигурации правил применительно к конкретным типам данных.
    /// </summary>
    public static class ValidationRulesValidator
    {
        /// <summary>
        /// Выполнить валидацию всех правил валидации
        /// </summary>
        public static List<string> Validate(
            IEnumerable<ValidationRule> parameterRules,
            IEnumerable<ValidationRule> connectorRules,
            IEnumerable<ValidationRule> geometryRules,
            IEnumerable<ValidationRule> fileLimitRules)
        {
            var errors = new List<string>();
            // Holds the IDs seen so far in any list, filled in call order, so the later rule of a
            // duplicate pair is the one reported. For example, parameter rule "R1" followed by
            // geometry rule "R1" gives "Геометрия: Дублирующийся ID 'R1'".
            var allIds = new HashSet<string>();

            // Валидация общих правил (все типы)
            foreach (var rule in parameterRules)
                ValidateRule(rule, "Параметр", allIds, errors);
            
            foreach (var rule in connectorRules)
            {
                ValidateRule(rule, "Коннектор", allIds, errors);
                ValidateConnectorParameters(rule, errors);
            }
            
            foreach (var rule in geometryRules)
                ValidateRule(rule, "Геометрия", allIds, errors);
            
            foreach (var rule in fileLimitRules)
            {
                ValidateRule(rule, "Лимит файла", allIds, errors);
                ValidateFileLimitParameters(rule, errors);
            }

            return errors;
        }

        /// <summary>
        /// Валидация базовых свойств правила
        /// </summary>
        private static void ValidateRule(ValidationRule rule, string ruleType, HashSet<string> allIds, List<string> errors)
        {
            // A blank ID is reported and never added to the set. Several rules with blank IDs each
            // get the empty-ID message but no duplicate message.
            if (string.IsNullOrWhiteSpace(rule.Id))
                errors.Add($"{ruleType}: ID не может быть пустым");
            else if (!allIds.Add(rule.Id))
                errors.Add($"{ruleType}: Дублирующийся ID '{rule.Id}'");

            // Name and category are checked even when the ID failed, so one rule can add up to
            // three messages.
            if (string.IsNullOrWhiteSpace(rule.Name))
                errors.Add($"{ruleType} [{rule.Id}]: Имя не может быть пустым");

            if (string.IsNullOrWhiteSpace(rule.Category))
                errors.Add($"{ruleType} [{rule.Id}]: Категория не может быть пустой");
        }

        /// <summary>
        /// Валидация параметров правил коннекторов
        /// </summary>
        private static void ValidateConnectorParameters(ValidationRule rule, List<string> errors)
        {
            // The range is checked only when both keys exist; with only one of them, nothing is
            // validated.
            if (rule.Parameters.ContainsKey("MinCount") && rule.Parameters.ContainsKey("MaxCount"))
            {
                var min = rule.GetParameter<int>("MinCount", 0);
                var max = rule.GetParameter<int>("MaxCount", 0);

                if (min < 0)
                    errors.Add($"Коннектор [{rule.Id}]: MinCount не может быть отрицательным");

                // The two checks are independent. MinCount -1 with MaxCount -2 adds two messages,
                // while MinCount 3 with MaxCount 3 adds none.
                if (max < min)
                    errors.Add($"Коннектор [{rule.Id}]: MaxCount ({max}) не может быть меньше MinCount ({min})");
            }
        }

        /// <summary>
        /// Валидация параметров правил лимитов файла
        /// </summary>
        private static void ValidateFileLimitParameters(ValidationRule rule, List<string> errors)
        {
            // Follows the same pattern as the connector counts, using doubles. WarningValue 10
            // with ErrorValue 5 gives the ordering message, and equal values are allowed.
            if (rule.Parameters.ContainsKey("WarningValue") && rule.Parameters.ContainsKey("ErrorValue"))
            {
                var warning = rule.GetParameter<double>("WarningValue", 0);
                var error = rule.GetParameter<double>("ErrorValue", 0);

                if (warning < 0)
                    errors.Add($"Лимит [{rule.Id}]: WarningValue не может быть отрицательным");

                if (error < warning)
                    errors.Add($"Лимит [{rule.Id}]: ErrorValue ({error}) не может быть меньше WarningValue ({warning})");
            }
        }
    }
}
