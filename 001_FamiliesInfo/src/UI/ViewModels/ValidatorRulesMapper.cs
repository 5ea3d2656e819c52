/*
 * Builds the rule rows shown for a validator by testing its display name or runtime type name
 * against fixed branches. Each branch produces hard-coded rule codes and captions bound to the
 * given settings. Branches are tried in order and the first match wins, so a name containing both
 * "Общие" and "Параметр" gets only the general rules. A validator that matches no branch gets a
 * single row built from its own name.
 */
using System;
using System.Collections.Generic;
using FamiliesInfo.Core.Validators;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// Сопоставляет правила из валидаторов с ViewModel
    /// </summary>
    public static class ValidatorRulesMapper
    {
        /// <summary>
        /// Получает все правила из валидатора
        /// </summary>
        public static IEnumerable<RuleViewModel> GetRulesFromValidator(IFamilyValidator validator, ValidationSettings settings)
        {
            // Every branch adds at least one row, so the returned list is never empty.
            var rules = new List<RuleViewModel>();

            // Для GeneralValidator
            if (validator.Name.Contains("Общие") || validator.GetType().Name == "GeneralValidator")
            {
                rules.Add(new RuleViewModel("G02", "Размер файла <= 5 МБ", settings));
                rules.Add(new RuleViewModel("G07", "Нет импортированной геометрии", settings));
                rules.Add(new RuleViewModel("G08", "Не на основе грани", settings));
                rules.Add(new RuleViewModel("G12", "Типоразмер 'По умолчанию'", settings));
            }
            // Для ParameterValidator
            else if (validator.Name.Contains("Параметр") || validator.GetType().Name == "ParameterValidator")
            {
                rules.Add(new RuleViewModel("P01", "Нет сторонних общих параметров", settings));
                rules.Add(new RuleViewModel("P02", "Обязательные параметры ФОП Р1", settings));
                rules.Add(new RuleViewModel("P03", "GP_Единица измерения заполнен", settings));
                rules.Add(new RuleViewModel("P04", "GP_Наименование заполнен", settings));
                rules.Add(new RuleViewModel("P05", "GP_Обозначение заполнен", settings));
                rules.Add(new RuleViewModel("P06", "GP_Масса (если >= 30 кг)", settings));
            }
            // Для ConnectorValidator
            else if (validator.Name.Contains("Коннектор") || validator.GetType().Name == "ConnectorValidator")
            {
                rules.Add(new RuleViewModel("C01", "Классификация систем корректна", settings));
                rules.Add(new RuleViewModel("C02", "Направление потока корректно", settings));
                rules.Add(new RuleViewModel("C03", "Конфигурация потока корректна", settings));
                rules.Add(new RuleViewModel("C04", "Тип детали семейства корректен", settings));
            }
            // Для GeometryValidator
            else if (validator.Name.Contains("Геометрия") || validator.GetType().Name == "GeometryValidator")
            {
                rules.Add(new RuleViewModel("GE01", "Проверка геометрии", settings));
            }
            // Для дисциплин (MEP) - особый случай
            else if (validator.GetType().Name.Contains("HVAC"))
            {
                rules.Add(new RuleViewModel("HVAC01", "Проверка ОВ категорий", settings));
            }
            else if (validator.GetType().Name.Contains("Plumbing"))
            {
                rules.Add(new RuleViewModel("PLM01", "Проверка ВК категорий", settings));
            }
            else if (validator.GetType().Name.Contains("Electrical"))
            {
                rules.Add(new RuleViewModel("ELC01", "Проверка ЭЛ категорий", settings));
            }
            else
            {
                // Общий случай - берем первые 5 символов как код
                rules.Add(new RuleViewModel(validator.Name.Substring(0, Math.Min(5, validator.Name.Length)),validator.Name, settings));
            }

            return rules;
        }
    }
}
