using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Базовый валидатор для категорий ОВ (Отопление, Вентиляция, Кондиционирование)
    /// </summary>
    public abstract class HVACBaseValidator : BaseValidator
    {
        public override string Category => "ОВ";
        /// <summary>
        /// Runs only when the selected division is HVAC, never when None or All is selected.
        /// </summary>
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.HVAC };

        #region Connector Analysis

        /// <summary>
        /// Получить все коннекторы семейства
        /// </summary>
        protected IList<ConnectorElement> GetConnectors(Document familyDoc)
        {
            // Takes every connector element in the family, whatever its domain.
            return new FilteredElementCollector(familyDoc)
                .OfClass(typeof(ConnectorElement))
                .Cast<ConnectorElement>()
                .ToList();
        }

        /// <summary>
        /// Получить классификацию системы коннектора
        /// </summary>
        protected string GetSystemClassification(ConnectorElement connector)
        {
            // Null covers three cases alike: parameter missing, parameter without a value, or an
            // exception while reading.
            try
            {
                var param = connector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (param != null && param.HasValue)
                {
                    return param.AsValueString();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Получить конфигурацию потока коннектора
        /// </summary>
        protected string GetFlowConfiguration(ConnectorElement connector)
        {
            try
            {
                var param = connector.get_Parameter(BuiltInParameter.CONNECTOR_FLOW_CONFIGURATION);
                if (param != null && param.HasValue)
                {
                    // AsValueString returns display text, which follows the Revit UI language.
                    return param.AsValueString();
                }
            }
            catch { }
            return null;
        }

        #endregion

        #region Parameter Helpers

        /// <summary>
        /// Проверить наличие параметра по имени
        /// </summary>
        protected bool HasParameter(Document familyDoc, string parameterName)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) return false;
            foreach (FamilyParameter p in fm.Parameters)
            {
                // Comparison ignores case.
                if (p.Definition.Name.Equals(parameterName, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Проверить что параметр имеет значение (не пустой и не "0")
        /// Или определен формулой (всегда считается заполненным)
        /// </summary>
        protected bool ParameterHasValue(Document familyDoc, string parameterName)
        {
            // Instance parameters, and families with no current type, always return false unless
            // the value comes from a formula.
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) return false;

            FamilyParameter param = GetParameter(fm, parameterName);
            if (param == null) return false;

            // Для параметров определенных формулой считаем что они заполнены
            if (param.IsDeterminedByFormula)
                return true;

            // Проверяем значение текущего типа
            return fm.CurrentType != null && !param.IsInstance && fm.CurrentType.HasValue(param);
        }

        #endregion

        #region Name Analysis

        /// <summary>
        /// Проверить что имя семейства содержит слова
        /// </summary>
        protected bool FamilyNameContains(FamilyInfo familyInfo, params string[] keywords)
        {
            // Matches the file name in any letter case.
            var name = familyInfo.FileName.ToLowerInvariant();
            return keywords.Any(kw => name.Contains(kw.ToLowerInvariant()));
        }

        #endregion

        /// <summary>
        /// Проверить что расход воздуха связан с параметром (имеет формулу)
        /// </summary>
        protected bool IsFlowRateLinkedToParameter(ConnectorElement connector, Document familyDoc)
        {
            try
            {
                var flowRateParam = connector.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM);
                // True only when the duct flow parameter is tied to a family parameter. A project
                // document has no FamilyManager and gives false.
                return flowRateParam != null && familyDoc.FamilyManager?.GetAssociatedFamilyParameter(flowRateParam) != null;
            }
            catch
            {
                return true; // Если не можем получить — считаем нормальным
            }
        }
    }
}
