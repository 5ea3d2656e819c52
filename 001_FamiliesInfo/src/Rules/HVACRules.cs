/*
 * Gathers fixed strings for checking HVAC families: sets of system classification names in English
 * and Russian, shared parameter names, and keyword fragments for recognising fire dampers,
 * ventilation units and exhaust fans.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Правила для категорий ОВ
    /// </summary>
    public static class HVACRules
    {
        // Классификации систем ОВ
        public static readonly HashSet<string> SupplyAirClassifications = new HashSet<string>
        {
            "Supply Air",
            "Приточный воздух",
            "Приток"
        };

        /// <summary>
        /// These sets use the default string comparer, which is ordinal and case-sensitive, so
        /// "exhaust air" would not match "Exhaust Air".
        /// </summary>
        public static readonly HashSet<string> ExhaustAirClassifications = new HashSet<string>
        {
            "Exhaust Air",
            "Отработанный воздух",
            "Вытяжка"
        };

        public static readonly HashSet<string> FittingClassifications = new HashSet<string>
        {
            "Fitting",
            "Фитинг",
            "Global",
            "Глобальный"
        };

        // Параметры
        public static readonly string FireDamperParameter = "Р1_Противопожарный клапан";
        public static readonly string VentilationSortParameter = "Р1_Сортировка_Новый";
        public static readonly string AirFlowParameter = "GP_Расход";
        /// <summary>
        /// Most entries are lower-case stems such as "противопожарн", so one substring can cover
        /// several word endings; "клапан ОЗ" and "КОЗ" keep their capitals.
        /// </summary>
        public static readonly string[] FireDamperKeywords = new[] { "противопожарн", "огнезадержива", "fire", "клапан ОЗ", "КОЗ" };


        // Ключевые слова для классификации
        public static readonly string[] VentilationUnitKeywords = new[] { "вентустановк", "приточн", "вытяжн",  "кондицион", "AHU", "RTU"};

        public static readonly string[] ExhaustFanKeywords = { "вентилятор", "fan",  "бытов"};
    }
}
