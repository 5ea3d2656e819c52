using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Вспомогательный класс для проверки соответствия категорий инженерным кабинетам.
    /// Определяет, какой кабинет (ОВ, ВК, ЭЛ, СС) должен быть назначен каждой категории.
    /// </summary>
    public static class CategoryMatcher
    {
        /// <summary>
        /// Категории, которые относятся к ОВ - Вентиляция (kv).
        /// </summary>
        private static readonly HashSet<BuiltInCategory> HVACCategories = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_DuctTerminal,           // Воздухораспределители
            BuiltInCategory.OST_DuctAccessory,          // Арматура воздуховодов
            BuiltInCategory.OST_DuctFitting,            // Фитинги воздуховодов
            BuiltInCategory.OST_MechanicalEquipment,    // Оборудование (может быть общим)
            BuiltInCategory.OST_FlexDuctCurves,         // Гибкие воздуховоды
            BuiltInCategory.OST_DuctCurves              // Кривые воздуховодов
        };

        /// <summary>
        /// Категории, которые относятся к ВК - Водоснабжение (vk).
        /// </summary>
        private static readonly HashSet<BuiltInCategory> PlumbingCategories = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_PipeCurves,             // Трубы
            BuiltInCategory.OST_PipeFitting,            // Фитинги труб
            BuiltInCategory.OST_PipeAccessory,          // Арматура труб
            BuiltInCategory.OST_Sprinklers,             // Спринклеры
            BuiltInCategory.OST_PlumbingFixtures,       // Сантехника
            BuiltInCategory.OST_FlexPipeCurves          // Гибкие трубы
        };

        /// <summary>
        /// Категории, которые относятся к ЭЛ - Электроснабжение (el).
        /// </summary>
        private static readonly HashSet<BuiltInCategory> ElectricalCategories = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_ElectricalEquipment,    // Электрооборудование
            BuiltInCategory.OST_ElectricalFixtures,     // Электроприборы
            BuiltInCategory.OST_LightingFixtures,       // Осветительные приборы
            BuiltInCategory.OST_LightingDevices         // Выключатели
        };

        /// <summary>
        /// Категории, которые относятся к СС - Слаботочные системы (ss).
        /// </summary>
        private static readonly HashSet<BuiltInCategory> LowCurrentCategories = new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_CommunicationDevices,   // Коммуникационные устройства
            BuiltInCategory.OST_DataDevices,            // Устройства данных
            BuiltInCategory.OST_FireAlarmDevices,       // Устройства пожарной сигнализации
            BuiltInCategory.OST_NurseCallDevices,       // Устройства вызова персонала
            BuiltInCategory.OST_SecurityDevices,        // Устройства безопасности
            BuiltInCategory.OST_TelephoneDevices        // Телефонные устройства
        };

        /// <summary>
        /// Проверяет, соответствует ли категория указанному инженерному кабинету.
        /// </summary>
        /// <param name="category">Категория элемента</param>
        /// <param name="division">Инженерный кабинет для проверки</param>
        /// <returns>true - категория соответствует кабинету</returns>
        public static bool IsMatchingDivision(BuiltInCategory? category, MepDivision division)
        {
            // A missing category never matches, even for a division that accepts every category
            // below.
            if (!category.HasValue)
                return false;

            // Each division checks only its own set, so a category in none of the four sets
            // matches no named division. For example, OST_Sprinklers matches Plumbing but not
            // HVAC.
            switch (division)
            {
                case MepDivision.HVAC:
                    return HVACCategories.Contains(category.Value);
                case MepDivision.Plumbing:
                    return PlumbingCategories.Contains(category.Value);
                case MepDivision.Electrical:
                    return ElectricalCategories.Contains(category.Value);
                case MepDivision.LowCurrent:
                    return LowCurrentCategories.Contains(category.Value);
                default:
                    // Unknown and any other unlisted value accept every non-null category.
                    return true; // Для Unknown не проверяем
            }
        }

        /// <summary>
        /// Получает ожидаемый инженерный кабинет для указанной категории.
        /// </summary>
        /// <param name="category">Категория элемента</param>
        /// <returns>Ожидаемый инженерный кабинет</returns>
        public static MepDivision? GetExpectedDivision(BuiltInCategory? category)
        {
            // Null is returned both for no category and for a category outside all four sets, so
            // callers cannot tell these two cases apart.
            if (!category.HasValue)
                return null;

            // The sets are checked in a fixed order, so a category added to two sets would resolve
            // to the first one. OST_MechanicalEquipment is only in the HVAC set, so it always
            // resolves to HVAC.
            if (HVACCategories.Contains(category.Value))
                return MepDivision.HVAC;
            
            if (PlumbingCategories.Contains(category.Value))
                return MepDivision.Plumbing;
            
            if (ElectricalCategories.Contains(category.Value))
                return MepDivision.Electrical;
            
            if (LowCurrentCategories.Contains(category.Value))
                return MepDivision.LowCurrent;

            // There is no expected division here, yet IsMatchingDivision still accepts such a
            // category for Unknown.
            return null; // Категория не относится к конкретному кабинету
        }

        /// <summary>
        /// Возвращает читаемое имя инженерного кабинета для UI.
        /// </summary>
        public static string GetDivisionDisplayName(MepDivision division)
        {
            switch (division)
            {
                case MepDivision.HVAC: return "ОВ - Вентиляция";
                case MepDivision.Plumbing: return "ВК - Водоснабжение";
                case MepDivision.Electrical: return "ЭЛ - Электроснабжение";
                case MepDivision.LowCurrent: return "СС - Слаботочные";
                // Unknown and any unlisted value are shown as the general label.
                default: return "Общие";
            }
        }
    }
}
