/*
 * Checks reference planes and the service-zone setup in families of selected MEP categories,
 * driven by category sets and name lists held in GeometryRules. Validate runs the plane check only
 * when FamilyInfo.Category is set and belongs to CategoriesRequiringReferencePlanes. It runs the
 * service-zone check only when the category belongs to CategoriesRequiringServiceZone. Both checks
 * stream warnings lazily. Planes are recognised by case-insensitive substrings of their names. A
 * service zone is recognised either by a visibility parameter or by a loaded family found by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>Проверки геометрии для канального оборудования</summary>
    public class GeometryValidator : BaseValidator
    {
        public override string Name => "Геометрия";
        public override string Category => "Геометрия";
        public override int Priority => 50;

        /// <summary>
        /// Returns the same category set that Validate itself tests before running the
        /// reference-plane check.
        /// </summary>
        protected override HashSet<BuiltInCategory> ApplicableCategories =>
            GeometryRules.CategoriesRequiringReferencePlanes;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // A null document or null info ends enumeration with no violations.
            if (familyDoc == null || familyInfo == null) yield break;

            // Проверка опорных плоскостей для канального оборудования
            if (familyInfo.Category.HasValue &&
                GeometryRules.CategoriesRequiringReferencePlanes.Contains(familyInfo.Category.Value))
            {
                foreach (var v in ValidateReferencePlanes(familyDoc, familyInfo))
                    yield return v;
            }

            // Проверка зоны обслуживания
            if (familyInfo.Category.HasValue && RequiresServiceZone(familyInfo.Category.Value))
            {
                foreach (var v in ValidateServiceZone(familyDoc, familyInfo))
                    yield return v;
            }
        }

        private IEnumerable<RuleViolation> ValidateReferencePlanes(Document familyDoc, FamilyInfo familyInfo)
        {
            var refPlanes = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(ReferencePlane))
                .Cast<ReferencePlane>()
                .ToList();

            var connectorElements = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(ConnectorElement))
                .Cast<ConnectorElement>()
                .ToList();

            // With no connector elements the plane check reports nothing, even though the planes
            // were already collected.
            if (connectorElements.Count == 0) yield break; // Нет коннекторов

            // Горизонтальная плоскость по центру коннекторов: имя содержит 'Центр' + 'Перед-Зад'
            bool hasHorizontal = refPlanes.Any(rp =>
                ContainsPattern(rp.Name, GeometryRules.CenterPlanePatterns) &&
                ContainsPattern(rp.Name, GeometryRules.FrontBackPatterns));

            // Вертикальная плоскость по центру геометрии: имя содержит 'Центр' + 'Лево-Право'
            bool hasVertical = refPlanes.Any(rp =>
                ContainsPattern(rp.Name, GeometryRules.CenterPlanePatterns) &&
                ContainsPattern(rp.Name, GeometryRules.LeftRightPatterns));

            // A single warning names whichever of the two planes is missing, or both, separated by
            // a comma.
            if (!hasHorizontal || !hasVertical)
            {
                var missing = new List<string>();
                if (!hasHorizontal) missing.Add("горизонтальная плоскость по центру коннекторов");
                if (!hasVertical) missing.Add("вертикальная плоскость по центру геометрии");

                yield return Warning("GE01", "Опорные плоскости",
                    "Рекомендуется наличие центральных опорных плоскостей для канального оборудования",
                    $"Отсутствует: {string.Join(", ", missing)}. " +
                    "Согласно п. 3.1.1 регламента, канальное оборудование должно иметь горизонтальную плоскость по центру коннекторов и вертикальную по центру геометрии.");
            }
        }

        private IEnumerable<RuleViolation> ValidateServiceZone(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            // Проверка наличия параметра видимости зоны обслуживания
            bool hasVisibilityParam = false;
            foreach (FamilyParameter param in fm.Parameters)
            {
                // Matching here is a case-sensitive substring test, unlike ContainsPattern. A
                // parameter counts when its name contains any configured name.
                if (GeometryRules.ServiceZoneParameterNames.Any(name =>
                    param.Definition.Name == name || param.Definition.Name.Contains(name)))
                {
                    hasVisibilityParam = true;
                    break;
                }
            }

            // Проверка наличия вложенного семейства зоны обслуживания
            var nestedFamilies = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .ToList();
            
            // Families loaded into the document count when their name equals the configured
            // service-zone family name or contains "Зона обслуживания".
            bool hasServiceZoneFamily = nestedFamilies.Any(f =>
                f.Name == GeometryRules.ServiceZoneFamilyName ||
                f.Name.Contains("Зона обслуживания"));

            // Предупреждаем, если отсутствует параметр видимости
            if (!hasVisibilityParam && !hasServiceZoneFamily)
            {
                // There are three outcomes: with neither the parameter nor the family, this
                // warning is issued. With the family but no parameter, the next warning is issued.
                // Whenever the parameter exists, nothing is reported.
                yield return Warning("GE03", "Зона обслуживания",
                    $"Рекомендуется добавить зону обслуживания для данной категории оборудования",
                    $"Согласно п. 5 регламента, необходимо использовать семейство '{GeometryRules.ServiceZoneFamilyName}' " +
                    $"и связать его с параметром видимости 'Зона обслуживания' или 'Р1_Зона обслуживания'.");
            }
            else if (hasServiceZoneFamily && !hasVisibilityParam)
            {
                yield return Warning("GE03", "Зона обслуживания",
                    "Семейство зоны обслуживания найдено, но отсутствует параметр управления видимостью",
                    "Необходимо добавить параметр 'Зона обслуживания' или 'Р1_Зона обслуживания' и связать его с параметром 'Видимые' вложенного семейства.");
            }
        }

        private bool RequiresServiceZone(BuiltInCategory category)
        {
            return GeometryRules.CategoriesRequiringServiceZone.Contains(category);
        }

        private bool ContainsPattern(string text, string[] patterns)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // Case-insensitive ordinal substring search. Null or empty names never match.
            return patterns.Any(pattern => text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
