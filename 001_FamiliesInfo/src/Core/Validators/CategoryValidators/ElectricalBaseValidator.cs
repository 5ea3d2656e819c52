/*
 * Holds shared helpers for electrical category validators, all of which report under the "ЭЛ"
 * category. The helpers read the family's connector elements, look up family parameters through
 * the family manager, and test the file name and nested families for keywords. The parameter
 * lookups return false or zero when no family manager is obtained. HasServiceZone turns any
 * exception into false.
 */
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Базовый валидатор для категорий электротехнических коннекторов
    /// </summary>
    public abstract class ElectricalBaseValidator : BaseValidator
    {
        public override string Category => "ЭЛ";

        protected System.Collections.Generic.IList<Autodesk.Revit.DB.ConnectorElement> GetConnectors(Autodesk.Revit.DB.Document familyDoc)
        {
            // Collects every connector element in the family document, not only those of one
            // domain.
            return new Autodesk.Revit.DB.FilteredElementCollector(familyDoc)
                .OfClass(typeof(Autodesk.Revit.DB.ConnectorElement))
                .Cast<Autodesk.Revit.DB.ConnectorElement>()
                .ToList();
        }

        protected bool HasParameter(Autodesk.Revit.DB.Document familyDoc, string parameterName)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) return false;

            foreach (Autodesk.Revit.DB.FamilyParameter param in fm.Parameters)
            {
                // Names match case-insensitively, so "зона обслуживания" finds "Зона
                // обслуживания". The first match ends the scan.
                if (param.Definition.Name.Equals(parameterName, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        protected bool ParameterHasValue(Autodesk.Revit.DB.Document familyDoc, string parameterName)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) return false;

            var param = GetParameter(fm, parameterName);
            if (param == null) return false;

            // A formula counts as a value for both type and instance parameters.
            if (param.IsDeterminedByFormula) return true;
            // Without a formula, only a type parameter read from the current type can count as
            // filled. An instance parameter, or a family with no current type, gives false.
            if (fm.CurrentType != null && !param.IsInstance)
                return fm.CurrentType.HasValue(param);

            return false;
        }

        protected Autodesk.Revit.DB.Domain? GetConnectorDomain(Autodesk.Revit.DB.ConnectorElement connector)
        {
            return connector.Domain;
        }

        protected bool HasServiceZone(Autodesk.Revit.DB.Document familyDoc)
        {
            try
            {
                // Проверяем параметры семейства
                if (HasParameter(familyDoc, "Зона обслуживания") ||
                    HasParameter(familyDoc, "Р1_Зона обслуживания"))
                    return true;

                // Или геометрию зоны
                var collector = new Autodesk.Revit.DB.FilteredElementCollector(familyDoc);
                var families = collector.OfClass(typeof(Autodesk.Revit.DB.Family)).Cast<Autodesk.Revit.DB.Family>();
                
                // Falls back to nested families: any loaded family whose name contains the text,
                // in any letter case, counts as a service zone.
                return families.Any(f => f.Name.IndexOf("Зона обслуживания", System.StringComparison.OrdinalIgnoreCase) >= 0);
            }
            catch { }
            return false;
        }

        protected int GetFamilyTypeCount(Autodesk.Revit.DB.Document familyDoc)
        {
            var fm = GetFamilyManager(familyDoc);
            // Returns 0 when the family manager is null.
            return fm?.Types.Size ?? 0;
        }

        protected bool FamilyNameContains(FamilyInfo familyInfo, params string[] keywords)
        {
            // The file name and each keyword are lower-cased with the invariant culture, so "Lamp"
            // matches the keyword "LAMP". An empty keyword list gives false.
            string fileName = familyInfo.FileName.ToLowerInvariant();
            return keywords.Any(kw => fileName.Contains(kw.ToLowerInvariant()));
        }

        protected string? GetSystemClassification(Autodesk.Revit.DB.ConnectorElement connector)
        {
            return null;
        }

        /// <summary>
        /// Проверить, является ли коннектор кабельным (CableTray или Conduit)
        /// </summary>
        protected bool IsConnectorCableTrayOrConduit(Autodesk.Revit.DB.ConnectorElement connector)
        {
            var domain = GetConnectorDomain(connector);
            // Only a connector whose domain is cable tray/conduit passes; a null domain gives
            // false.
            return domain.HasValue && domain.Value == Autodesk.Revit.DB.Domain.DomainCableTrayConduit;
        }
    }
}
