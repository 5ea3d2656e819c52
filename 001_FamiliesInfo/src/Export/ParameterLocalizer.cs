/*
 * Turns technical parameter keys and flow-direction values into Russian display text using two
 * fixed lookup tables. Parameter names are lowercased and have spaces turned into underscores
 * before lookup, so "Air Flow" and "air_flow" find the same entry. Flow directions are matched
 * exactly, case included. A lookup that misses returns the input unchanged, and blank input
 * returns itself (null returns an empty string), so callers can pass any text through without
 * checking it first. HasLocalization normalizes the same way as GetLocalizedParameterName, so the
 * two agree on which names translate.
 */
using System.Collections.Generic;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Локализатор технических названий параметров Revit на русский язык
    /// </summary>
    public static class ParameterLocalizer
    {
        /// <summary>
        /// Keys must be lowercase with underscores, because that is the only form the normalization
        /// produces; a key with capitals or spaces could never be found. The collection initializer
        /// calls Add, so a duplicate key would make the type initializer throw on first use.
        /// Several keys share a translation (connector_width and width, for example), so the
        /// mapping cannot be reversed.
        /// </summary>
        private static readonly Dictionary<string, string> _parameterNames = new Dictionary<string, string>
        {
            // === КОННЕКТОРЫ ===
            { "connector_flow_direction", "Направление потока" },
            { "connector_system_classification", "Классификация системы" },
            { "connector_shape", "Форма" },
            { "connector_width", "Ширина" },
            { "connector_height", "Высота" },
            { "connector_radius", "Радиус" },
            { "connector_diameter", "Диаметр" },
            
            // === ТЕХНИЧЕСКИЕ ПАРАМЕТРЫ ===
            { "air_flow", "Расход воздуха" },
            { "voltage", "Напряжение" },
            { "power", "Мощность" },
            { "pressure", "Давление" },
            { "temperature", "Температура" },
            { "flow_rate", "Расход" },
            { "capacity", "Производительность" },
            { "efficiency", "КПД" },
            { "apparent_load", "Полная нагрузка" },
            { "current", "Ток" },
            { "number_of_poles", "Количество полюсов" },
            { "short_circuit_current", "Ток короткого замыкания" },
            { "luminous_flux", "Световой поток" },
            { "wattage", "Мощность (Вт)" },
            { "luminous_intensity", "Сила света" },
            { "color_temperature", "Цветовая температура" },
            
            // === ВЕНТИЛЯЦИЯ ===
            { "duct_type", "Тип воздуховода" },
            { "system_type", "Тип системы" },
            { "system_classification", "Классификация системы" },
            { "static_pressure", "Статическое давление" },
            { "velocity_pressure", "Динамическое давление" },
            { "total_pressure", "Полное давление" },
            { "velocity", "Скорость" },
            
            // === ВК ===
            { "pipe_type", "Тип трубы" },
            { "nominal_diameter", "Номинальный диаметр" },
            { "nominal_radius", "Номинальный радиус" },
            { "water_flow", "Расход воды" },
            { "pressure_drop", "Потеря давления" },
            
            // === ОБЩИЕ ===
            { "family_name", "Имя семейства" },
            { "type_name", "Имя типа" },
            { "manufacturer", "Производитель" },
            { "model", "Модель" },
            { "description", "Описание" },
            { "comments", "Комментарии" },
            { "url", "URL" },
            { "cost", "Стоимость" },
            { "assembly_code", "Код сборки" },
            { "keynote", "Ключевая пометка" },
            
            // === ГЕОМЕТРИЯ ===
            { "width", "Ширина" },
            { "height", "Высота" },
            { "depth", "Глубина" },
            { "length", "Длина" },
            { "diameter", "Диаметр" },
            { "radius", "Радиус" },
            { "thickness", "Толщина" },
            { "weight", "Вес" },
            { "volume", "Объем" },
            { "area", "Площадь" },
            
            // === МАТЕРИАЛЫ ===
            { "material", "Материал" },
            { "finish", "Отделка" },
            { "fire_rating", "Огнестойкость" },
            { "acoustic_rating", "Звукоизоляция" },
            { "thermal_resistance", "Термическое сопротивление" },
            { "u_value", "Коэффициент теплопередачи" },
        };

        /// <summary>
        /// Uses the default case-sensitive comparer: "Supply" matches, "supply" does not. In and
        /// Supply give the same text, and so do Out, Return and Exhaust.
        /// </summary>
        private static readonly Dictionary<string, string> _flowDirections = new Dictionary<string, string>
        {
            { "In", "Приток" },
            { "Out", "Вытяжка" },
            { "Bidirectional", "Двунаправленный" },
            { "Supply", "Приток" },
            { "Return", "Вытяжка" },
            { "Exhaust", "Вытяжка" },
        };

        /// <summary>
        /// Преобразует техническое название параметра в читаемое русское
        /// </summary>
        public static string GetLocalizedParameterName(string technicalName)
        {
            // A whitespace-only name comes back unchanged; null becomes an empty string.
            if (string.IsNullOrWhiteSpace(technicalName))
                return technicalName ?? string.Empty;

            // Нормализуем название (убираем пробелы, приводим к нижнему регистру)
            string normalized = technicalName.ToLowerInvariant().Replace(" ", "_");

            // Ищем в словаре
            if (_parameterNames.TryGetValue(normalized, out string? localizedName))
            {
                return localizedName;
            }

            // Если не нашли - возвращаем как есть (возможно уже на русском)
            return technicalName;
        }

        /// <summary>
        /// Локализует направление потока воздуха/жидкости
        /// </summary>
        public static string GetLocalizedFlowDirection(string? flowDirection)
        {
            // Blank values are handled the same way as blank parameter names.
            if (string.IsNullOrWhiteSpace(flowDirection))
                return flowDirection ?? string.Empty;

            // The raw value is looked up without normalization, so "IN" or " In" with a leading
            // space is returned untranslated.
            if (_flowDirections.TryGetValue(flowDirection, out string? localizedDirection))
            {
                return localizedDirection;
            }

            return flowDirection;
        }

        /// <summary>
        /// Проверяет, есть ли перевод для данного параметра
        /// </summary>
        public static bool HasLocalization(string technicalName)
        {
            // Blank names report no translation, even though GetLocalizedParameterName would
            // return them as they are.
            if (string.IsNullOrWhiteSpace(technicalName))
                return false;

            // Must stay identical to the normalization in GetLocalizedParameterName, so that this
            // returns true exactly when that method finds a translation.
            string normalized = technicalName.ToLowerInvariant().Replace(" ", "_");
            return _parameterNames.ContainsKey(normalized);
        }
    }
}
