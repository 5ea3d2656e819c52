// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): перечисления, которые называет код.
// Числа, которые код приводит или сравнивает, совпадают с числами Revit.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctTerminal = -2008013,
        OST_DuctAccessory = -2008016,
        OST_FlexDuctCurves = -2008020,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_FlexPipeCurves = -2008050,
        OST_PipeAccessory = -2008055,
        OST_TelephoneDevices = -2008075,
        OST_NurseCallDevices = -2008077,
        OST_SecurityDevices = -2008079,
        OST_CommunicationDevices = -2008081,
        OST_DataDevices = -2008083,
        OST_FireAlarmDevices = -2008085,
        OST_LightingDevices = -2008087,
        OST_Sprinklers = -2008099,
        OST_ElectricalEquipment = -2001040,
        OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_Lines = -2000051,
        OST_Connector = -2007000
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_URL = -1002114,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        FAMILY_HOSTING_BEHAVIOR = -1002130,
        FAMILY_CONTENT_PART_TYPE = -1140908,
        CONNECTOR_FLOW_CONFIGURATION = -1140111,
        RBS_CONNECTOR_DIAMETER_PARAM = -1140105,
        RBS_CONNECTOR_RADIUS = -1140106,
        RBS_CONNECTOR_WIDTH = -1140107,
        RBS_CONNECTOR_HEIGHT = -1140108,
        RBS_DUCT_FLOW_PARAM = -1114132,
        RBS_DUCT_PIPE_ANGLE_PARAM = -1140110,
        RBS_PIPE_FLOW_PARAM = -1140109,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1140325,
        RBS_PIPE_SYSTEM_TYPE_PARAM = -1140326,
        RBS_PIPE_SYSTEM_CLASSIFICATION_PARAM = -1140327
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_CONSTRUCTION = -5000106 }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ConnectorProfileType { Round = 0, Rectangular = 1, Oval = 2 }

    public enum Domain { DomainUndefined = 0, DomainHvac = 1, DomainElectrical = 2, DomainPiping = 3, DomainCableTrayConduit = 4 }

    public enum PartType
    {
        Undefined = -1, Normal = 0, Elbow = 5, Tee = 6, Transition = 7, Cross = 8, Cap = 9,
        TapPerpendicular = 10, TapAdjustable = 11, Union = 13, MultiPort = 20, SpudPerpendicular = 22, SpudAdjustable = 23
    }

    public enum FamilyHostingBehavior { None = 0, Wall = 1, Floor = 2, Ceiling = 3, Roof = 4, Face = 5 }

    public enum ViewFamily { Invalid, FloorPlan, ThreeDimensional }

    /// <summary>
    /// Only three members here. In Revit, ViewType also has CeilingPlan and Elevation ahead of
    /// ThreeD, which there has the value 4. This stub numbers ThreeD as 2, so code that casts or
    /// compares ViewType numbers sees different values.
    /// </summary>
    public enum ViewType { Undefined, FloorPlan, ThreeD }

    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

    public enum DisplayStyle { Undefined, ShadingWithEdges }

    public enum ViewDuplicateOption { WithDetailing }

    public enum UnitType { UT_Undefined, UT_Length, UT_Number }

    public enum DisplayUnitType { DUT_UNDEFINED, DUT_MILLIMETERS }

    public enum DetachFromCentralOption { DoNotDetach }
}
