/*
 * Holds fixed sets of allowed equipment names and manufacturers and suggests near matches for a
 * misspelled value. Both lookups share one routine that scores every entry by Levenshtein
 * distance, ignoring case, keeps those within the given limit and orders them nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FamiliesInfo.Core.Data
{
    /// <summary>
    /// Справочник наименований оборудования и заводов-изготовителей (значения GP_Наименование и GP_Завод изготовитель).
    /// </summary>
    public static class NamingDictionary
    {
        /// <summary>Разрешённые наименования</summary>
        public static readonly HashSet<string> AllowedNames = new()
        {
            "Анемостат",
            "Воздухораспределитель",
            "Вентилятор канальный",
            "Вентилятор крышный",
            "Вентиляционная установка",
            "Глушитель шума",
            "Диффузор",
            "Задвижка",
            "Клапан воздушный",
            "Клапан обратный",
            "Клапан противопожарный",
            "Коллектор",
            "Конвектор",
            "Кран шаровой",
            "Насос циркуляционный",
            "Радиатор",
            "Ревизия",
            "Решетка вентиляционная",
            "Спринклер",
            "Унитаз",
            "Умывальник",
            "Фильтр",
            "Фанкойл",
            "Щит распределительный",
            "Извещатель пожарный дымовой",
            "Извещатель пожарный тепловой",
            "Светильник",
            "Розетка",
            "Выключатель"
        };

        /// <summary>Разрешённые заводы-изготовители</summary>
        public static readonly HashSet<string> AllowedManufacturers = new()
        {
            "Арктос",
            "Веза",
            "Вентс",
            "Данфосс",
            "Грундфос",
            "Systemair",
            "Danfoss",
            "Grundfos",
            "Wilo",
            "Rehau",
            "Valtec",
            "Oventrop",
            "Kermi",
            "Purmo",
            "IEK",
            "Schneider Electric",
            "ABB",
            "Болид",
            "Рубеж"
        };

        /// <summary>Наименования, близкие по написанию (не более maxDistance правок), ближайшие первыми</summary>
        public static IEnumerable<string> FindSimilarNames(string value, int maxDistance) => FindSimilar(AllowedNames, value, maxDistance);

        /// <summary>Изготовители, близкие по написанию (не более maxDistance правок), ближайшие первыми</summary>
        public static IEnumerable<string> FindSimilarManufacturers(string value, int maxDistance) => FindSimilar(AllowedManufacturers, value, maxDistance);

        /// <summary>
        /// Lazy: nothing is computed until the result is enumerated, and each enumeration
        /// recomputes all distances. Both sides are lowered with invariant rules, so a lower-case
        /// spelling of an entry scores 0. Ties are broken by ordinal order of the entry text, so
        /// the output does not depend on hash set order. A negative maxDistance gives an empty
        /// result.
        /// </summary>
        private static IEnumerable<string> FindSimilar(IEnumerable<string> entries, string value, int maxDistance)
        {
            return entries
                .Select(entry => (entry, distance: Distance(entry.ToLowerInvariant(), value.ToLowerInvariant())))
                .Where(x => x.distance <= maxDistance)
                .OrderBy(x => x.distance)
                .ThenBy(x => x.entry, StringComparer.Ordinal)
                .Select(x => x.entry);
        }

        /// <summary>Расстояние Левенштейна</summary>
        private static int Distance(string a, string b)
        {
            // Two-row dynamic programming: previous holds distances from the first i-1 characters
            // of a to every prefix of b, starting with 0..b.Length for an empty a.
            var previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var current = new int[b.Length + 1];
                // Turning i characters of a into an empty string takes i deletions.
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    // Minimum of insertion, deletion and substitution, the last free when
                    // characters match. For a = "ab", b = "b": row one is [1, 1], and in row two
                    // the matching 'b' gives previous[0] + 0 = 1, so the distance is 1.
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                previous = current;
            }
            // With an empty a the loop never runs and the result is b.Length.
            return previous[b.Length];
        }
    }
}
