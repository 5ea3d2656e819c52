using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators;

/// <summary>
/// Fills familyInfo.Connectors with a description of each connector and then runs the connector
/// checks.
/// </summary>
public class ConnectorValidator : BaseValidator
{
    public override string Name => "Коннекторы";
    public override string Category => "Коннекторы";
    public override int Priority => 30;

    public override MepDivision[] ApplicableDivisions => new[]
    {
        MepDivision.HVAC, MepDivision.Plumbing, MepDivision.Electrical
    };

    protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
    {
        BuiltInCategory.OST_DuctTerminal,
        BuiltInCategory.OST_DuctAccessory,
        BuiltInCategory.OST_DuctFitting,
        BuiltInCategory.OST_PipeFitting,
        BuiltInCategory.OST_PipeAccessory,
        BuiltInCategory.OST_PlumbingFixtures,
        BuiltInCategory.OST_ElectricalFixtures,
        BuiltInCategory.OST_ElectricalEquipment,
        BuiltInCategory.OST_MechanicalEquipment,
        BuiltInCategory.OST_Sprinklers,
        BuiltInCategory.OST_CommunicationDevices,
        BuiltInCategory.OST_DataDevices,
        BuiltInCategory.OST_FireAlarmDevices,
        BuiltInCategory.OST_SecurityDevices
    };

    public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
    {
        // This method is not an iterator. The collection into familyInfo happens as soon as
        // Validate is called, and the result is a ready list.
        var violations = new List<RuleViolation>();
        var collector = new FilteredElementCollector(familyDoc);
        var connectors = collector.OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>().ToList();

        // This runs before the empty check. With zero connectors nothing is added, and each call
        // on the same FamilyInfo appends another set of entries.
        CollectConnectorInfo(connectors, familyInfo);

        if (connectors.Count == 0)
        {
            // Categories outside RequiresConnectors, such as mechanical equipment, return no
            // violation when they have no connectors.
            if (RequiresConnectors(familyInfo.Category))
            {
                violations.Add(Warning("C00",
                    "Отсутствуют коннекторы",
                    "Семейство данной категории должно иметь коннекторы"));
            }
            return violations;
        }

        // The order of these calls sets the order of violations in the report.
        violations.AddRange(ValidateConnectorParameterBinding(connectors, familyDoc));
        violations.AddRange(ValidatePairedConnectors(connectors));
        violations.AddRange(ValidateConnectorConfiguration(connectors, familyInfo));
        violations.AddRange(ValidateConnectorClassificationByCategory(connectors, familyInfo));
        violations.AddRange(ValidateFlowParameterBinding(familyDoc, familyInfo));
        violations.AddRange(ValidateLossCoefficient(familyDoc, familyInfo));

        return violations;
    }

    /// <summary>
    /// Each field is read in its own try block, so one failing read leaves only that field at its
    /// default. The entry is always added.
    /// </summary>
    private void CollectConnectorInfo(IEnumerable<ConnectorElement> connectors, FamilyInfo familyInfo)
    {
        foreach (var connector in connectors)
        {
            var connInfo = new ConnectorInfo
            {
                Id = connector.Id.IntegerValue,
                Shape = connector.Shape.ToString()
            };

            try
            {
                // The pipe parameter is read only when the duct parameter does not exist at all,
                // not when it exists but is empty.
                var sysClassParam = connector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM) ??
                                    connector.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM);
                if (sysClassParam != null)
                    connInfo.SystemClassification = sysClassParam.AsValueString();
            }
            catch { }

            try
            {
                // Oval connectors are described by a radius. Shapes other than round, oval and
                // rectangular keep no size.
                if (connector.Shape == ConnectorProfileType.Round ||
                    connector.Shape == ConnectorProfileType.Oval)
                {
                    var rParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_RADIUS);
                    if (rParam != null && rParam.HasValue)
                        connInfo.Radius = rParam.AsDouble();
                }
                else if (connector.Shape == ConnectorProfileType.Rectangular)
                {
                    var wParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_WIDTH);
                    var hParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_HEIGHT);
                    if (wParam != null && wParam.HasValue)
                        connInfo.Width = wParam.AsDouble();
                    if (hParam != null && hParam.HasValue)
                        connInfo.Height = hParam.AsDouble();
                }
            }
            catch { }

            try
            {
                var origin = connector.Origin;
                if (origin != null)
                {
                    connInfo.OriginX = origin.X;
                    connInfo.OriginY = origin.Y;
                    connInfo.OriginZ = origin.Z;
                }
                // BasisZ of the connector's coordinate system is stored as its direction.
                var direction = connector.CoordinateSystem?.BasisZ;
                if (direction != null)
                {
                    connInfo.DirectionX = direction.X;
                    connInfo.DirectionY = direction.Y;
                    connInfo.DirectionZ = direction.Z;
                }
            }
            catch { }

            try
            {
                connInfo.Domain = connector.Domain.ToString();
            }
            catch { }

            try
            {
                var angleParam = connector.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_ANGLE_PARAM);
                if (angleParam != null && angleParam.HasValue)
                    connInfo.Angle = angleParam.AsDouble() * 180 / Math.PI;
            }
            catch { }

            try
            {
                var commentParam = connector.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                if (commentParam != null && commentParam.HasValue)
                    connInfo.Description = commentParam.AsString();
            }
            catch { }

            // These fields are always false and 0 here.
            connInfo.IsConnected = false;
            connInfo.AllRefsCount = 0;

            familyInfo.Connectors.Add(connInfo);
        }
    }

    /// <summary>
    /// A family without a category never requires connectors.
    /// </summary>
    private bool RequiresConnectors(BuiltInCategory? category)
    {
        if (!category.HasValue) return false;

        return category.Value == BuiltInCategory.OST_DuctTerminal ||
               category.Value == BuiltInCategory.OST_DuctFitting ||
               category.Value == BuiltInCategory.OST_DuctAccessory ||
               category.Value == BuiltInCategory.OST_PipeFitting ||
               category.Value == BuiltInCategory.OST_PipeAccessory ||
               category.Value == BuiltInCategory.OST_PlumbingFixtures ||
               category.Value == BuiltInCategory.OST_Sprinklers;
    }

    private IEnumerable<RuleViolation> ValidateConnectorParameterBinding(
        IEnumerable<ConnectorElement> connectors,
        Document familyDoc)
    {
        // This set is case-insensitive, but the three Contains checks below are case-sensitive
        // substring matches.
        var connectorSizeParams = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Диаметр", "Радиус", "Ширина", "Высота", "DN", "Diameter", "Radius", "Width", "Height",
            "Connector Diameter", "Connector Width", "Connector Height"
        };

        // A single family parameter with a matching name suppresses G10 for every connector. Only
        // the name is checked, not any link to the connector.
        var familyParamsBound = false;
        var famMgr = familyDoc.FamilyManager;
        foreach (FamilyParameter param in famMgr.Parameters)
        {
            if (connectorSizeParams.Contains(param.Definition.Name) ||
                param.Definition.Name.Contains("Диаметр") ||
                param.Definition.Name.Contains("Ширина") ||
                param.Definition.Name.Contains("Высота"))
            {
                familyParamsBound = true;
                break;
            }
        }

        foreach (var connector in connectors)
        {
            bool connectorHasValue = false;
            string connectorInfo = "";

            // Connectors of other shapes keep connectorHasValue false and an empty description, so
            // they warn unless a matching family parameter exists.
            if (connector.Shape == ConnectorProfileType.Round ||
                connector.Shape == ConnectorProfileType.Oval)
            {
                var radiusParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_RADIUS);
                if (radiusParam != null)
                {
                    // A read-only radius counts as having a value.
                    connectorHasValue = radiusParam.HasValue || radiusParam.IsReadOnly;
                    connectorInfo = $"круглый (R={radiusParam.AsValueString()})";
                }
            }
            else if (connector.Shape == ConnectorProfileType.Rectangular)
            {
                var widthParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_WIDTH);
                var heightParam = connector.get_Parameter(BuiltInParameter.RBS_CONNECTOR_HEIGHT);

                // A rectangular connector needs both width and height to have values.
                connectorHasValue = (widthParam != null && widthParam.HasValue) &&
                                     (heightParam != null && heightParam.HasValue);

                if (widthParam != null && heightParam != null)
                    connectorInfo = $"прямоугольный ({widthParam.AsValueString()} x {heightParam.AsValueString()})";
            }

            if (!connectorHasValue && !familyParamsBound)
            {
                yield return Warning("G10",
                    "Привязка размеров коннектора",
                    $"Коннектор {connector.Id.IntegerValue} ({connectorInfo}): размеры должны быть связаны с параметрами семейства",
                    "Создайте параметр типа для размеров коннектора и свяжите с геометрией");
            }
        }
    }

    private IEnumerable<RuleViolation> ValidatePairedConnectors(IEnumerable<ConnectorElement> connectors)
    {
        var connectorsList = connectors.ToList();
        // The reminder is given only for exactly two connectors. Any other count adds nothing.
        if (connectorsList.Count == 2)
        {
            yield return Warning("G11",
                "Связь коннекторов",
                "Проверьте, что парные коннекторы связаны между собой");
        }
    }

    private IEnumerable<RuleViolation> ValidateConnectorConfiguration(
        IEnumerable<ConnectorElement> connectors,
        FamilyInfo familyInfo)
    {
        foreach (var connector in connectors)
        {
            var sysClassParam = connector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM) ??
                                connector.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM);
            // A missing parameter and one without a value both add C01, once per connector.
            if (sysClassParam == null || !sysClassParam.HasValue)
            {
                yield return Warning("C01",
                    "Классификация системы",
                    $"Коннектор {connector.Id.IntegerValue}: не задана классификация системы");
            }
        }
    }

    private IEnumerable<RuleViolation> ValidateConnectorClassificationByCategory(
        IEnumerable<ConnectorElement> connectors,
        FamilyInfo familyInfo)
    {
        var category = familyInfo.Category;
        if (category == null) yield break;

        // Categories not listed, such as pipe accessories, get an empty array and skip this check.
        string[] allowedClassifications = category switch
        {
            BuiltInCategory.OST_DuctTerminal => new[] { "Supply Air", "Return Air", "Exhaust Air", "Приточный воздух", "Отработанный воздух", "Вытяжной воздух" },
            BuiltInCategory.OST_DuctFitting => new[] { "Supply Air", "Return Air", "Exhaust Air", "Приточный воздух", "Отработанный воздух", "Вытяжной воздух" },
            BuiltInCategory.OST_DuctCurves => new[] { "Supply Air", "Return Air", "Exhaust Air", "Приточный воздух", "Отработанный воздух", "Вытяжной воздух" },
            BuiltInCategory.OST_PipeFitting => new[] { "Fitting", "Глобальный", "фитинг", "глобальный" },
            BuiltInCategory.OST_PipeCurves => new[] { "Fitting", "Глобальный", "Приточный воздух", "Отработанный воздух", "фитинг", "глобальный" },
            _ => Array.Empty<string>()
        };

        if (allowedClassifications.Length == 0) yield break;

        foreach (var connector in connectors)
        {
            var sysClassParam = connector.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM) ??
                                connector.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM);
            if (sysClassParam == null || !sysClassParam.HasValue) continue;

            var classification = sysClassParam.AsValueString();
            if (string.IsNullOrEmpty(classification)) continue;

            // This is a case-insensitive substring match. For example, "Supply Air 2" is accepted
            // because it contains "Supply Air".
            if (!allowedClassifications.Any(c => classification.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                yield return Warning("HC01",
                    "Классификация коннектора",
                    $"Коннектор {connector.Id.IntegerValue}: неожиданная классификация '{classification}'",
                    $"Для категории ожидается: {string.Join(" или ", allowedClassifications.Take(3))}");
            }
        }
    }

    private IEnumerable<RuleViolation> ValidateFlowParameterBinding(Document familyDoc, FamilyInfo familyInfo)
    {
        // This check applies only to air terminals.
        if (familyInfo.Category != BuiltInCategory.OST_DuctTerminal) yield break;

        var famMgr = familyDoc.FamilyManager;
        if (famMgr == null) yield break;

        var flowParamNames = new[] { "GP_Расход", "Расход", "Flow", "Airflow", "GP_Расход воздуха" };

        FamilyParameter? flowParam = null;
        // Names are tried in order and the first one found wins. If both "GP_Расход" and "Расход"
        // exist, only "GP_Расход" is checked.
        foreach (var name in flowParamNames)
        {
            flowParam = GetParameter(famMgr, name);
            if (flowParam != null) break;
        }

        if (flowParam == null)
        {
            yield return Warning("HC02",
                "Параметр расхода",
                "Не найден параметр расхода для воздухораспределителя",
                "Добавьте параметр GP_Расход и свяжите с коннектором");
        }
        else
        {
            // The flow parameter must be an instance parameter. The КМС parameter below is the
            // reverse and must be a type parameter.
            if (!flowParam.IsInstance)
            {
                yield return Warning("HC02",
                    "Параметр расхода",
                    "Параметр расхода должен быть параметром экземпляра",
                    "Измените GP_Расход на параметр экземпляра для связи с коннектором");
            }
        }
    }

    private IEnumerable<RuleViolation> ValidateLossCoefficient(Document familyDoc, FamilyInfo familyInfo)
    {
        if (familyInfo.Category != BuiltInCategory.OST_DuctTerminal) yield break;

        var famMgr = familyDoc.FamilyManager;
        if (famMgr == null) yield break;

        var kmsParamNames = new[] { "КМС", "Коэффициент потерь", "Loss Coefficient", "Pressure Loss Coefficient" };

        FamilyParameter? kmsParam = null;
        foreach (var name in kmsParamNames)
        {
            kmsParam = GetParameter(famMgr, name);
            if (kmsParam != null) break;
        }

        if (kmsParam == null)
        {
            yield return Warning("HC03",
                "Коэффициент потерь",
                "Не найден параметр КМС (коэффициент местного сопротивления)",
                "Добавьте параметр типа для КМС и свяжите с коннектором");
        }
        else if (kmsParam.IsInstance)
        {
            yield return Warning("HC03",
                "Коэффициент потерь",
                "КМС должен быть параметром типа",
                "Измените параметр КМС на параметр типа");
        }
    }
}
