/*
 * Warns when a family's geometry looks the same at the Coarse, Medium and Fine detail levels.
 * Validate picks one sample element: the first GenericForm found, otherwise the first Extrusion,
 * otherwise the first Blend. It reads that element's geometry at each level and counts
 * positive-volume solids with CountGeometryObjects. The warning comes only when all three counts
 * are non-zero and equal, so the comparison is by count, not by shape.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>Проверка наличия геометрии на разных уровнях детализации</summary>
    public class LodValidator : BaseValidator
    {
        public override string Name => "Уровни детализации";
        public override string Category => "Геометрия";
        public override int Priority => 50;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // A null document or null info ends enumeration with no violations.
            if (familyDoc == null || familyInfo == null) yield break;

            // Получаем геометрию семейства
            var collector = new FilteredElementCollector(familyDoc);
            
            // Ищем GenericForm или Extrusion для проверки геометрии
            var genericForm = collector.OfClass(typeof(GenericForm)).FirstOrDefault() as Element;
            // Only the first element found is sampled, so any other forms in the family do not
            // affect the result.
            if (genericForm == null)
            {
                // Если нет GenericForm, ищем Extrusion
                genericForm = new FilteredElementCollector(familyDoc)
                    .OfClass(typeof(Extrusion))
                    .FirstOrDefault() as Element;
            }
            if (genericForm == null)
            {
                // Если нет Extrusion, ищем Blend
                genericForm = new FilteredElementCollector(familyDoc)
                    .OfClass(typeof(Blend))
                    .FirstOrDefault() as Element;
            }

            // A family with no form of these three kinds is not checked.
            if (genericForm == null) yield break; // Нет геометрии для проверки

            // Проверяем уровни детализации: Coarse = 1, Medium = 2, Fine = 3
            var detailLevels = new[]
            {
                ViewDetailLevel.Coarse,
                ViewDetailLevel.Medium,
                ViewDetailLevel.Fine
            };

            var geometryCounts = new Dictionary<ViewDetailLevel, int>();

            foreach (var level in detailLevels)
            {
                // Each level uses its own Options object. Only the DetailLevel differs between the
                // three geometry reads.
                var options = new Options
                {
                    DetailLevel = level,
                    ComputeReferences = false
                };

                // A geometry failure at any level records 0 for that level, which then blocks the
                // warning because fewer than three counts are non-zero.
                try
                {
                    var geometry = genericForm.get_Geometry(options);
                    int count = CountGeometryObjects(geometry);
                    geometryCounts[level] = count;
                }
                catch
                {
                    geometryCounts[level] = 0;
                }
            }

            // Проверяем, есть ли разница в геометрии между уровнями
            // Если геометрия одинакова для всех уровней - возможно, LOD не настроены
            var nonZeroCounts = geometryCounts.Values.Where(c => c > 0).ToList();
            
            // Counts 2, 2, 2 give LOD01. Counts 1, 2, 2 do not, because there are two distinct
            // values. Counts 0, 3, 3 do not, because only two counts are non-zero.
            if (nonZeroCounts.Count == detailLevels.Length && nonZeroCounts.Distinct().Count() == 1)
            {
                yield return Warning("LOD01", "Уровни детализации",
                    "Семейство имеет одинаковую геометрию для всех уровней детализации (Coarse/Medium/Fine)",
                    $"Геометрических объектов: Coarse={geometryCounts[ViewDetailLevel.Coarse]}, " +
                    $"Medium={geometryCounts[ViewDetailLevel.Medium]}, " +
                    $"Fine={geometryCounts[ViewDetailLevel.Fine]}");
            }
        }

        /// <summary>
        /// Counts solids with positive volume and recurses into GeometryInstance contents. Curves
        /// and zero-volume solids add nothing. For example, one solid plus an instance holding two
        /// solids gives 3.
        /// </summary>
        private int CountGeometryObjects(GeometryElement geometry)
        {
            if (geometry == null) return 0;

            int count = 0;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Solid solid && solid.Volume > 0)
                {
                    count++;
                }
                else if (obj is GeometryInstance instance)
                {
                    count += CountGeometryObjects(instance.GetInstanceGeometry());
                }
            }
            return count;
        }
    }
}
