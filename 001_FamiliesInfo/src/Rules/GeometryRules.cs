using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Правила проверки геометрии семейств
    /// </summary>
    public static class GeometryRules
    {
        // Категории, для которых требуется зона обслуживания
        public static readonly HashSet<BuiltInCategory> CategoriesRequiringServiceZone =
            new HashSet<BuiltInCategory>
            {
                // ОВ
                BuiltInCategory.OST_MechanicalEquipment,   // Оборудование ОВ

                // Электрика  
                BuiltInCategory.OST_ElectricalEquipment,   // Электрооборудование
                BuiltInCategory.OST_FireAlarmDevices       // Пожарная сигнализация

            };

        // Категории, для которых требуются опорные плоскости
        public static readonly HashSet<BuiltInCategory> CategoriesRequiringReferencePlanes =
            new HashSet<BuiltInCategory>
            {
                BuiltInCategory.OST_MechanicalEquipment,   // Оборудование ОВ
                BuiltInCategory.OST_DuctAccessory          // Арматура воздуховодов
            };

        // Ключевые слова для поиска опорных плоскостей по НАЗВАНИЮ
        public static readonly string[] CenterPlanePatterns = { "Center", "Центр" };
        /// <summary>
        /// Each list holds English and Russian names side by side, so planes named in either
        /// language are covered. Each of these two lists holds both sides of one axis.
        /// </summary>
        public static readonly string[] FrontBackPatterns = { "Front", "Back", "Передняя", "Задняя" };
        public static readonly string[] LeftRightPatterns = { "Left", "Right", "Левая", "Правая" };

        // Специальные требования для категорий
        public static readonly string ServiceZoneFamilyName = "Р1_АРТ_Зона обслуживания";

        // Список возможных параметров для зоны обслуживания
        public static readonly string[] ServiceZoneParameterNames = new[]
        {
            "Зона обслуживания",
            "Р1_Зона обслуживания"
        };
    }
}
