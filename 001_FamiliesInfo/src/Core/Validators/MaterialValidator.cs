/*
 * Collects GenericForm and Extrusion elements of the family document, reads their geometry at fine
 * detail and counts the faces of every solid with positive volume, tallying those whose
 * MaterialElementId is invalid. CheckMaterials carries the two counters by ref and recurses into
 * geometry instances, so all elements and nesting levels add to one shared pair of totals. At most
 * one warning follows: MAT01 when more than half of the counted faces lack a material, MAT02 when
 * some but not more than half do. Nothing is reported when there are no such elements or no faces
 * are counted.
 */
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор для проверки материалов геометрии семейства.
    /// Проверяет, что у элементов геометрии назначены материалы.
    /// </summary>
    public class MaterialValidator : BaseValidator
    {
        public override string Name => "Материалы";
        public override string Category => "Геометрия";
        public override int Priority => 55;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Find all Extrusion and GenericForm elements (not nested families)
            var geometryElements = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(GenericForm))
                .Cast<Element>()
                .ToList();

            // Keeps only extrusions whose id is not already listed, so an element returned by both
            // collectors is counted once.
            geometryElements.AddRange(
                new FilteredElementCollector(familyDoc)
                    .OfClass(typeof(Extrusion))
                    .Cast<Element>()
                    .Where(e => geometryElements.All(g => g.Id != e.Id)));

            if (geometryElements.Count == 0)
                yield break;

            // Get options for geometry access
            Options options = new Options
            {
                DetailLevel = ViewDetailLevel.Fine,
                ComputeReferences = false
            };

            int withoutMaterial = 0;
            int total = 0;

            foreach (var elem in geometryElements)
            {
                // An exception for one element skips only the rest of that element, and faces it
                // counted before failing stay in the shared totals.
                try
                {
                    GeometryElement geomElem = elem.get_Geometry(options);
                    CheckMaterials(geomElem, ref withoutMaterial, ref total);
                }
                catch
                {
                    // Some elements might not have accessible geometry
                }
            }

            // Report if more than 50% of geometry lacks materials
            if (total > 0 && withoutMaterial > 0)
            {
                // Example: 6 of 10 faces without material gives 60% and MAT01, while 5 of 10 gives
                // exactly 50%, which is not above the limit, so MAT02.
                double percentage = (double)withoutMaterial / total * 100;
                if (percentage > 50)
                {
                    yield return Warning("MAT01", "Материалы",
                        "Большая часть геометрии не имеет назначенного материала",
                        $"Граней без материала: {withoutMaterial} из {total} ({percentage:F0}%)");
                }
                else if (withoutMaterial > 0)
                {
                    yield return Warning("MAT02", "Материалы",
                        "Некоторые грани геометрии не имеют назначенного материала",
                        $"Граней без материала: {withoutMaterial} из {total}");
                }
            }
        }

        /// <summary>
        /// Adds into the caller's counters through ref and descends into GeometryInstance geometry
        /// recursively; objects that are neither solids nor instances, such as curves, are ignored.
        /// </summary>
        private void CheckMaterials(GeometryElement geometry, ref int withoutMaterial, ref int total)
        {
            if (geometry == null) return;

            foreach (GeometryObject geomObj in geometry)
            {
                // Solids with zero volume are skipped, so their faces are not counted at all.
                if (geomObj is Solid solid && solid.Volume > 0)
                {
                    foreach (Face face in solid.Faces)
                    {
                        total++;
                        if (face.MaterialElementId == ElementId.InvalidElementId)
                        {
                            withoutMaterial++;
                        }
                    }
                }
                else if (geomObj is GeometryInstance instance)
                {
                    // Handle nested geometry (inside families)
                    CheckMaterials(instance.GetInstanceGeometry(), ref withoutMaterial, ref total);
                }
            }
        }
    }
}
