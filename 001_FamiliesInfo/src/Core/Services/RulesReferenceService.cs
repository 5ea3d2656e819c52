/*
 * Holds a fixed catalogue of validation rules in code and hands it out whole or narrowed to one
 * division. GetAllRules concatenates the group builders in a fixed order into one list of 93
 * RuleDefinition objects, and GetRulesByDivision filters that list. Each builder and each call
 * creates new objects, so no state is shared and a caller may change what it gets without
 * affecting later calls. Each rule is built from positional arguments: code, group name,
 * description, list of divisions, severity ("Error" or "Warning" in every entry here), a flag, and
 * a parameter name or null.
 */
using System.Collections.Generic;
using System.Linq;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    public static class RulesReferenceService
    {
        /// <summary>
        /// The builder calls run in the same order every time, so the result keeps the group order
        /// below and, inside each group, the order written there. Nothing sorts by code, and
        /// callers that show rules in a list see them in this order.
        /// </summary>
        public static List<RuleDefinition> GetAllRules()
        {
            // A fresh list on each call means the rules are rebuilt every time, including on each
            // GetRulesByDivision call.
            var rules = new List<RuleDefinition>();
            rules.AddRange(GetGeneralRules());
            rules.AddRange(GetParameterRules());
            rules.AddRange(GetNamingRules());
            rules.AddRange(GetFilenameRules());
            rules.AddRange(GetNestedFilenameRules());
            rules.AddRange(GetConnectorRules());
            rules.AddRange(GetDetailTypeRules());
            rules.AddRange(GetGeometryRules());
            rules.AddRange(GetLodRules());
            rules.AddRange(GetMaterialRules());
            rules.AddRange(GetHvacParameterRules());
            rules.AddRange(GetHvacConnectorRules());
            rules.AddRange(GetPlumbingParameterRules());
            rules.AddRange(GetElectricalParameterRules());
            rules.AddRange(GetLowCurrentParameterRules());
            rules.AddRange(GetCollectorRevisionRules());
            rules.AddRange(GetSprinklerRules());
            rules.AddRange(GetElectricalConnectorRules());
            rules.AddRange(GetLowCurrentConnectorRules());
            rules.AddRange(GetSpecialCategoryRules());
            // Codes are unique across all groups, but the last argument is not: "GP_Масса" appears
            // in P06 and HP02, and "Р1_Группирование" appears in HP05, VP01, EP01 and LP03. A
            // lookup by parameter name can therefore return several rules.
            return rules;
        }

        /// <summary>
        /// Every rule here uses "Все" except G05, G10 and G11, which are limited to "ОВ" and "ВК".
        /// Only G02 carries a parameter name, "FileSizeMB"; the others pass null.
        /// </summary>
        private static List<RuleDefinition> GetGeneralRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("G02", "Общие", "Размер файла не более 5 МБ", new List<string>{"Все"}, "Error", true, "FileSizeMB"),
                new RuleDefinition("G03", "Общие", "Версия Revit >= 2019", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G04", "Общие", "Наличие вида Preview", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G05", "Общие", "Видимость коннекторов на Preview", new List<string>{"ОВ","ВК"}, "Warning", true, null),
                new RuleDefinition("G06", "Общие", "Нет Shared вложенных семейств", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G07", "Общие", "Нет импортированной геометрии", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G08", "Общие", "Не на основе грани", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G10", "Общие", "Привязка размеров коннекторов", new List<string>{"ОВ","ВК"}, "Warning", true, null),
                new RuleDefinition("G11", "Общие", "Связь парных коннекторов", new List<string>{"ОВ","ВК"}, "Warning", true, null),
                new RuleDefinition("G12", "Общие", "Типоразмер 'По умолчанию'", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("G13", "Общие", "Параметры во всех типоразмерах", new List<string>{"Все"}, "Warning", true, null),
                new RuleDefinition("G14", "Общие", "Имена вложенных по регламенту", new List<string>{"Все"}, "Error", true, null),
            };
        }

        /// <summary>
        /// Every rule applies to "Все". P03 through P06 name the parameter they concern, and P06 is
        /// the only "Warning" here. P01, P02 and P07 pass null.
        /// </summary>
        private static List<RuleDefinition> GetParameterRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("P01", "Параметры", "Нет сторонних общих параметров", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("P02", "Параметры", "Обязательные параметры ФОП Р1", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("P03", "Параметры", "GP_Единица измерения заполнен", new List<string>{"Все"}, "Error", true, "GP_Единица измерения"),
                new RuleDefinition("P04", "Параметры", "GP_Наименование заполнен", new List<string>{"Все"}, "Error", true, "GP_Наименование"),
                new RuleDefinition("P05", "Параметры", "GP_Обозначение заполнен", new List<string>{"Все"}, "Error", true, "GP_Обозначение"),
                new RuleDefinition("P06", "Параметры", "GP_Масса заполнен (>= 30 кг)", new List<string>{"Все"}, "Warning", true, "GP_Масса"),
                new RuleDefinition("P07", "Параметры", "Связь параметров вложенных", new List<string>{"Все"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// Both rules apply to "Все" and are "Error". Each passes as its last argument the
        /// parameter named in its description. "GP_Наименование" also appears as the last argument
        /// of P04.
        /// </summary>
        private static List<RuleDefinition> GetNamingRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("NP01", "Справочник", "GP_Наименование по справочнику", new List<string>{"Все"}, "Error", true, "GP_Наименование"),
                new RuleDefinition("NP02", "Справочник", "GP_Завод изготовитель по справочнику", new List<string>{"Все"}, "Error", true, "GP_Завод изготовитель"),
            };
        }

        /// <summary>
        /// All seven rules apply to "Все" and pass null for the parameter. F07 is the only
        /// "Warning" among them.
        /// </summary>
        private static List<RuleDefinition> GetFilenameRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("F01", "Имя файла", "Префикс Р1_", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F02", "Имя файла", "Код категории корректен", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F03", "Имя файла", "Категория соответствует коду", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F04", "Имя файла", "Наименование = GP_Наименование", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F05", "Имя файла", "Изготовитель = GP_Завод изготовитель", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F06", "Имя файла", "Минимум 3 части в имени", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("F07", "Имя файла", "Метка К для комплексных", new List<string>{"Все"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// These mirror F01 and F02 for nested families and add NF03 as a "Warning". All three
        /// apply to "Все".
        /// </summary>
        private static List<RuleDefinition> GetNestedFilenameRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("NF01", "Вложенные", "Префикс Р1_ для вложенных", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("NF02", "Вложенные", "Код категории вложенного", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("NF03", "Вложенные", "Метка В для вложенных", new List<string>{"Все"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// C00 is the only rule in the catalogue whose list names all four divisions "ОВ", "ВК",
        /// "ЭЛ" and "СС" without "Все". C04 adds "ЭЛ" to the pair used by C01 and C03.
        /// </summary>
        private static List<RuleDefinition> GetConnectorRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("C00", "Коннекторы", "Наличие MEP коннекторов", new List<string>{"ОВ","ВК","ЭЛ","СС"}, "Error", true, null),
                new RuleDefinition("C01", "Коннекторы", "Классификация систем корректна", new List<string>{"ОВ","ВК"}, "Error", true, null),
                new RuleDefinition("C03", "Коннекторы", "Конфигурация потока корректна", new List<string>{"ОВ","ВК"}, "Error", true, null),
                new RuleDefinition("C04", "Коннекторы", "Тип детали семейства корректен", new List<string>{"ОВ","ВК","ЭЛ"}, "Error", true, null),
            };
        }

        /// <summary>
        /// All are "Error". Each is limited to "ОВ", "ВК" or both, so GetRulesByDivision("ЭЛ") or
        /// ("СС") returns none of them.
        /// </summary>
        private static List<RuleDefinition> GetDetailTypeRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("D01", "Тип детали", "Арматура воздуховодов — вставляется", new List<string>{"ОВ"}, "Error", true, null),
                new RuleDefinition("D02", "Тип детали", "Воздухораспределители — нормальный", new List<string>{"ОВ"}, "Error", true, null),
                new RuleDefinition("D03", "Тип детали", "Оборудование ОВ — норм./вставляется", new List<string>{"ОВ"}, "Error", true, null),
                new RuleDefinition("D04", "Тип детали", "СДВ — тип по элементу", new List<string>{"ОВ"}, "Error", true, null),
                new RuleDefinition("D05", "Тип детали", "Арматура трубопроводов — вставляется", new List<string>{"ОВ","ВК"}, "Error", true, null),
                new RuleDefinition("D07", "Тип детали", "СДТ — тип по элементу", new List<string>{"ОВ","ВК"}, "Error", true, null),
                new RuleDefinition("D08", "Тип детали", "Сантехника — нормальный", new List<string>{"ВК"}, "Error", true, null),
                new RuleDefinition("D09", "Тип детали", "Спринклеры — нормальный", new List<string>{"ВК"}, "Error", true, null),
            };
        }

        /// <summary>
        /// Both apply to "Все", are "Error" and pass null for the parameter.
        /// </summary>
        private static List<RuleDefinition> GetGeometryRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("GE01", "Геометрия", "Точка вставки в Origin", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("GE03", "Геометрия", "Корректные размеры", new List<string>{"Все"}, "Error", true, null),
            };
        }

        /// <summary>
        /// A group with a single rule that applies to "Все".
        /// </summary>
        private static List<RuleDefinition> GetLodRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("LOD01", "LOD", "Уровень детализации корректен", new List<string>{"Все"}, "Error", true, null),
            };
        }

        /// <summary>
        /// Both apply to "Все", are "Error" and pass null for the parameter.
        /// </summary>
        private static List<RuleDefinition> GetMaterialRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("MAT01", "Материалы", "Корректные имена материалов", new List<string>{"Все"}, "Error", true, null),
                new RuleDefinition("MAT02", "Материалы", "Нет дубликатов материалов", new List<string>{"Все"}, "Error", true, null),
            };
        }

        /// <summary>
        /// All nine are limited to "ОВ" and name a parameter. HP08 and HP09 are "Warning"; the rest
        /// are "Error". For HP08 and HP09 the last argument drops the bracketed note from the
        /// description, for example "Р1_Мощность".
        /// </summary>
        private static List<RuleDefinition> GetHvacParameterRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("HP01", "Параметры ОВ", "GP_Код оборудования", new List<string>{"ОВ"}, "Error", true, "GP_Код оборудования"),
                new RuleDefinition("HP02", "Параметры ОВ", "GP_Масса", new List<string>{"ОВ"}, "Error", true, "GP_Масса"),
                new RuleDefinition("HP03", "Параметры ОВ", "GP_Количество_Новый", new List<string>{"ОВ"}, "Error", true, "GP_Количество_Новый"),
                new RuleDefinition("HP04", "Параметры ОВ", "Р1_Сортировка_Новый", new List<string>{"ОВ"}, "Error", true, "Р1_Сортировка_Новый"),
                new RuleDefinition("HP05", "Параметры ОВ", "Р1_Группирование", new List<string>{"ОВ"}, "Error", true, "Р1_Группирование"),
                new RuleDefinition("HP06", "Параметры ОВ", "GP_Этаж", new List<string>{"ОВ"}, "Error", true, "GP_Этаж"),
                new RuleDefinition("HP07", "Параметры ОВ", "Р1_Секция", new List<string>{"ОВ"}, "Error", true, "Р1_Секция"),
                new RuleDefinition("HP08", "Параметры ОВ", "Р1_Мощность (оборудование)", new List<string>{"ОВ"}, "Warning", true, "Р1_Мощность"),
                new RuleDefinition("HP09", "Параметры ОВ", "Р1_Напряжение (оборудование)", new List<string>{"ОВ"}, "Warning", true, "Р1_Напряжение"),
            };
        }

        /// <summary>
        /// All three are limited to "ОВ" and pass null. Only HC01 is "Error".
        /// </summary>
        private static List<RuleDefinition> GetHvacConnectorRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("HC01", "Коннекторы ОВ", "Классификация по категории", new List<string>{"ОВ"}, "Error", true, null),
                new RuleDefinition("HC02", "Коннекторы ОВ", "Параметр расхода заполнен", new List<string>{"ОВ"}, "Warning", true, null),
                new RuleDefinition("HC03", "Коннекторы ОВ", "КМС указан", new List<string>{"ОВ"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// These are limited to "ВК". VP01 to VP04 are "Error" and VP05 is "Warning". The structure
        /// matches the "ЭЛ" group below entry for entry, with the same parameter names.
        /// </summary>
        private static List<RuleDefinition> GetPlumbingParameterRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("VP01", "Параметры ВК", "Р1_Группирование", new List<string>{"ВК"}, "Error", true, "Р1_Группирование"),
                new RuleDefinition("VP02", "Параметры ВК", "GP_Этаж", new List<string>{"ВК"}, "Error", true, "GP_Этаж"),
                new RuleDefinition("VP03", "Параметры ВК", "Р1_Секция", new List<string>{"ВК"}, "Error", true, "Р1_Секция"),
                new RuleDefinition("VP04", "Параметры ВК", "GP_Наименование экземпляра", new List<string>{"ВК"}, "Error", true, "GP_Наименование экземпляра"),
                new RuleDefinition("VP05", "Параметры ВК", "GP_Код оборудования", new List<string>{"ВК"}, "Warning", true, "GP_Код оборудования"),
            };
        }

        /// <summary>
        /// These are limited to "ЭЛ" and have the same parameter names and severities, in the same
        /// order, as the "ВК" group above.
        /// </summary>
        private static List<RuleDefinition> GetElectricalParameterRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("EP01", "Параметры ЭОМ", "Р1_Группирование", new List<string>{"ЭЛ"}, "Error", true, "Р1_Группирование"),
                new RuleDefinition("EP02", "Параметры ЭОМ", "GP_Этаж", new List<string>{"ЭЛ"}, "Error", true, "GP_Этаж"),
                new RuleDefinition("EP03", "Параметры ЭОМ", "Р1_Секция", new List<string>{"ЭЛ"}, "Error", true, "Р1_Секция"),
                new RuleDefinition("EP04", "Параметры ЭОМ", "GP_Наименование экземпляра", new List<string>{"ЭЛ"}, "Error", true, "GP_Наименование экземпляра"),
                new RuleDefinition("EP05", "Параметры ЭОМ", "GP_Код оборудования", new List<string>{"ЭЛ"}, "Warning", true, "GP_Код оборудования"),
            };
        }

        /// <summary>
        /// These are limited to "СС". LP06 repeats the file-size check of G02 as a "Warning" and
        /// passes null. G02 already applies to "Все", so filtering by "СС" returns both rules.
        /// </summary>
        private static List<RuleDefinition> GetLowCurrentParameterRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("LP01", "Параметры СС", "GP_Количество", new List<string>{"СС"}, "Error", true, "GP_Количество"),
                new RuleDefinition("LP02", "Параметры СС", "Р1_Сортировка", new List<string>{"СС"}, "Error", true, "Р1_Сортировка"),
                new RuleDefinition("LP03", "Параметры СС", "Р1_Группирование", new List<string>{"СС"}, "Error", true, "Р1_Группирование"),
                new RuleDefinition("LP04", "Параметры СС", "GP_Этаж", new List<string>{"СС"}, "Error", true, "GP_Этаж"),
                new RuleDefinition("LP05", "Параметры СС", "Р1_Секция", new List<string>{"СС"}, "Error", true, "Р1_Секция"),
                new RuleDefinition("LP06", "Параметры СС", "Размер файла <= 5 Мб", new List<string>{"СС"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// All three are limited to "ВК" and name a parameter. CR03 is the only "Warning".
        /// </summary>
        private static List<RuleDefinition> GetCollectorRevisionRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("CR01", "Коллекторы/Ревизии", "Р1_Теги для коллекторов = AutomaticMEPTrace", new List<string>{"ВК"}, "Error", true, "Р1_Теги"),
                new RuleDefinition("CR02", "Коллекторы/Ревизии", "Р1_Направление для ревизий", new List<string>{"ВК"}, "Error", true, "Р1_Направление"),
                new RuleDefinition("CR03", "Коллекторы/Ревизии", "Р1_Зона обслуживания для ревизий", new List<string>{"ВК"}, "Warning", true, "Р1_Зона обслуживания"),
            };
        }

        /// <summary>
        /// A group with a single rule, a "Warning" limited to "ВК", that passes null.
        /// </summary>
        private static List<RuleDefinition> GetSprinklerRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("SP01", "Спринклеры", "Подкатегория эпюры распыления", new List<string>{"ВК"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// EC02 is one of the three rules whose flag argument is false. The other two are LC01 and
        /// LC02, and all three describe a manual check.
        /// </summary>
        private static List<RuleDefinition> GetElectricalConnectorRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("EC01", "Коннекторы ЭОМ", "Наличие электрического коннектора", new List<string>{"ЭЛ"}, "Error", true, null),
                new RuleDefinition("EC02", "Коннекторы ЭОМ", "Тип системы коннектора (ручная проверка)", new List<string>{"ЭЛ"}, "Warning", false, null),
            };
        }

        /// <summary>
        /// LC01 and LC02 pass false for the flag, and LC01 does so while being "Error". LC03 passes
        /// true and names "Р1_Диаметр".
        /// </summary>
        private static List<RuleDefinition> GetLowCurrentConnectorRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("LC01", "Коннекторы СС", "Тип системы ≠ Power (ручная проверка)", new List<string>{"СС"}, "Error", false, null),
                new RuleDefinition("LC02", "Коннекторы СС", "Соответствие типа системы категории (ручная проверка)", new List<string>{"СС"}, "Warning", false, null),
                new RuleDefinition("LC03", "Коннекторы СС", "Связь диаметра коннектора с параметром", new List<string>{"СС"}, "Warning", true, "Р1_Диаметр"),
            };
        }

        /// <summary>
        /// Each rule is limited to one division. S04 is the only one that names a parameter,
        /// "Р1_Мощность", which HP08 also uses for "ОВ".
        /// </summary>
        private static List<RuleDefinition> GetSpecialCategoryRules()
        {
            return new List<RuleDefinition>
            {
                new RuleDefinition("S01", "Специфичные", "Оборудование ОВ: соед. детали ВхВых", new List<string>{"ОВ"}, "Warning", true, null),
                new RuleDefinition("S02", "Специфичные", "Сантехника: коннекторы ХВС/ГВС/Канализация", new List<string>{"ВК"}, "Error", true, null),
                new RuleDefinition("S03", "Специфичные", "Оборудование ВК: насосы и бойлеры", new List<string>{"ВК"}, "Warning", true, null),
                new RuleDefinition("S04", "Специфичные", "Оборудование ВК: мощность и напряжение", new List<string>{"ВК"}, "Warning", true, "Р1_Мощность"),
                new RuleDefinition("S05", "Специфичные", "Отопительные приборы: классификация Supply/Return", new List<string>{"ВК"}, "Error", true, null),
                new RuleDefinition("S06", "Специфичные", "Спринклеры: классификация Fire Protection", new List<string>{"ВК"}, "Error", true, null),
                new RuleDefinition("S07", "Специфичные", "СС: коннекторы Cable Tray/Conduit", new List<string>{"СС"}, "Error", true, null),
                new RuleDefinition("S08", "Специфичные", "Пожарные извещатели: типоразмеры", new List<string>{"СС"}, "Warning", true, null),
            };
        }

        /// <summary>
        /// Returns the full catalogue or the rules that apply to one division, always as a new
        /// list.
        /// </summary>
        public static List<RuleDefinition> GetRulesByDivision(string division)
        {
            // A null, empty or whitespace division, or the literal "Все", skips filtering.
            if (string.IsNullOrWhiteSpace(division) || division == "Все")
            {
                return GetAllRules();
            }

            // List.Contains compares strings exactly. For example, "ЭЛ" returns every "Все" rule
            // plus C00, C04, EP01 to EP05, EC01 and EC02, in catalogue order. An unknown or
            // differently cased value, such as "эл", matches no division list and returns only the
            // "Все" rules.
            return GetAllRules().Where(r => r.ApplicableDivisions.Contains("Все") || r.ApplicableDivisions.Contains(division)).ToList();
        }
    }
}
