using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Helpers
{
    /// <summary>
    /// Утилита для работы с версиями Revit
    /// </summary>
    public static class RevitVersionHelper
    {
        /// <summary>
        /// Парсит версию формата вида "20253" -> 2025
        /// </summary>
        public static int? ParseVersionYear(string format)
        {
            if (string.IsNullOrEmpty(format))
                return null;

            // Ищем 4-значный год (20XX)
            var match = Regex.Match(format, @"20[12]\d");
            // The pattern matches only years 2010–2029 and takes the first match: "20253" yields
            // 2025. Null, empty or no match yields null.
            if (match.Success && int.TryParse(match.Value, out int year))
            {
                return year;
            }

            return null;
        }
    }
}
