/*
 * Provides shared helpers for water supply and drainage validators. They collect connectors, read
 * a connector's system type and flow configuration as display text, look up parameters by name,
 * and match file-name keywords. They also search nested families and detect heating devices. The
 * connector parameter readers and the nested-family search catch exceptions and fall back to null
 * or false, while IsFlowRateLinkedToParameter falls back to true. Subclasses such as
 * PipeAccessoryValidator call these helpers from their own Validate iterators.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Базовый валидатор для категорий ВК (Водоснабжение, Канализация)
    /// </summary>
    public abstract class PlumbingBaseValidator : BaseValidator
    {
        public override string Category => "ВК";
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.Plumbing };

        #region Connector Analysis

        /// <summary>
        /// Получить все коннекторы семейства
        /// </summary>
        protected IList<ConnectorElement> GetConnectors(Document familyDoc)
        {
            // Collects every connector element in the family document into a new list, so callers
            // can read Count and iterate more than once.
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
            try
            {
                // Reads the duct system type; the pipe system type is read by
                // GetPipeSystemClassification below.
                var param = connector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM);
                if (param != null && param.HasValue)
                {
                    // AsValueString returns formatted display text rather than the stored value,
                    // so callers compare strings.
                    return param.AsValueString();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Получить классификацию системы трубопровода
        /// </summary>
        protected string GetPipeSystemClassification(ConnectorElement connector)
        {
            try
            {
                var param = connector.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM);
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
            // Makes a linear, case-insensitive ordinal scan over all family parameters; returns
            // false when there is no family manager.
            foreach (FamilyParameter p in fm.Parameters)
            {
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
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) return false;

            // The order of the tests matters. A formula makes any parameter count as filled, even
            // an instance parameter. Without a formula, an instance parameter is always reported
            // empty, and a type parameter is filled only if the current type exists and holds a
            // value for it.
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
            // Lowercases both sides, so matching is case-insensitive; finding any single keyword
            // as a substring is enough, and an empty keyword list yields false.
            var name = familyInfo.FileName.ToLowerInvariant();
            return keywords.Any(kw => name.Contains(kw.ToLowerInvariant()));
        }

        #endregion

        /// <summary>
        /// Проверить что расход жидкости связан с параметром (имеет формулу)
        /// </summary>
        protected bool IsFlowRateLinkedToParameter(ConnectorElement connector, Document familyDoc)
        {
            try
            {
                var flowRateParam = connector.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM);
                // The null-conditional access yields false instead of an exception when there is
                // no family manager; a connector without a pipe flow parameter also gives false.
                return flowRateParam != null && familyDoc.FamilyManager?.GetAssociatedFamilyParameter(flowRateParam) != null;
            }
            catch
            {
                return true; // Если не можем получить — считаем нормальным
            }
        }

        /// <summary>
        /// Проверить наличие вложенных семейств по имени
        /// </summary>
        protected bool HasNestedFamily(Document familyDoc, string namePattern)
        {
            try
            {
                var familyInstances = new FilteredElementCollector(familyDoc)
                    .OfClass(typeof(FamilyInstance));

                // Returns at the first instance whose family name contains the pattern; instances
                // whose symbol or family is null are skipped.
                foreach (FamilyInstance instance in familyInstances)
                {
                    var symbol = instance.Symbol;
                    if (symbol != null && symbol.Family != null)
                    {
                        var name = symbol.Family.Name ?? string.Empty;
                        // An empty pattern matches any nested family, since IndexOf returns 0 for
                        // an empty string. A null pattern throws inside the try, and the method
                        // returns false.
                        if (name.IndexOf(namePattern, System.StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        #region Heating Devices

        /// <summary>
        /// Определить является ли семейство системой отопления
        /// </summary>
        protected bool IsHeatingDevice(FamilyInfo familyInfo)
        {
            // Uses a substring match on the lowercased file name, so a name like
            // 'Радиатор_стальной' qualifies through 'радиатор'.
            return FamilyNameContains(familyInfo, "радиатор", "radiator", "конвектор", "convector",
                                                   "отопительный прибор", "heating device");
        }

        #endregion
    }
}
