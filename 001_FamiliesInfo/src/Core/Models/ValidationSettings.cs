using System.Collections.Generic;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Настройки валидации семейств
    /// </summary>
    public class ValidationSettings
    {
        /// <summary>
        /// Проверка правила включена?
        /// </summary>
        public bool IsRuleEnabled(string ruleId) => 
            !EnabledRules.TryGetValue(ruleId, out bool isEnabled) || isEnabled;

        /// <summary>
        /// Проверка валидатора включен?
        /// </summary>
        public bool IsValidatorEnabled(string validatorName) =>
            !EnabledValidators.TryGetValue(validatorName, out bool isEnabled) || isEnabled;

        /// <summary>
        /// Выбранная дисциплина
        /// </summary>
        public MepDivision SelectedDivision { get; set; } = MepDivision.HVAC;

        /// <summary>
        /// Включенные правила (ключ = ruleId, значение = включено/выключено)
        /// </summary>
        public Dictionary<string, bool> EnabledRules { get; set; } = new();

        /// <summary>
        /// Включенные валидаторы
        /// </summary>
        public Dictionary<string, bool> EnabledValidators { get; set; } = new();

        /// <summary>
        /// Последние открытые папки (для UI)
        /// </summary>
        public List<string> RecentFolders { get; set; } = new();
    }
}
