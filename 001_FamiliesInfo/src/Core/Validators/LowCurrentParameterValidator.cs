/*
 * Checks low-current device families: for each name in RequiredInstanceParams it reports an error
 * when the family manager has no parameter of that name, coded through GetRuleCode, then warns
 * with LP06 when the family file on disk is larger than 5 MB. The method is an iterator, so
 * nothing runs until the caller enumerates it, and it ends with no results when GetFamilyManager
 * returns null.
 */
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using System.Collections.Generic;
using System.IO;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор для семейств слаботочных систем (СС).
    /// Проверяет параметры на соответствие требованиям для слаботочных систем.
    /// </summary>
    public class LowCurrentParameterValidator : BaseValidator
    {
        public override string Name => "Параметры СС";
        public override string Category => "Параметры";
        public override int Priority => 28;
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.LowCurrent };

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_CommunicationDevices,
            BuiltInCategory.OST_DataDevices,
            BuiltInCategory.OST_FireAlarmDevices,
            BuiltInCategory.OST_SecurityDevices,
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            FamilyManager fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            // LP – Обязательные инстанс-параметры
            foreach (var pName in RequiredInstanceParams)
            {
                // Only presence by name is tested here; whether the parameter found is an instance
                // or a type parameter is not checked.
                if (GetParameter(fm, pName) == null)
                    yield return Error(GetRuleCode(pName), $"Отсутствует {pName}",
                        $"Обязательный параметр '{pName}' не найден",
                        "Добавьте параметр из ФОП Р1 как параметр экземпляра");
            }

            // LP – Размер файла
            const long MaxFileSizeBytes = 5 * 1024 * 1024;
            // The size check is skipped when FilePath is empty or names no existing file.
            if (!string.IsNullOrEmpty(familyInfo.FilePath) && File.Exists(familyInfo.FilePath))
            {
                var fileInfo = new FileInfo(familyInfo.FilePath);
                // Strictly greater: a file of exactly 5,242,880 bytes passes, and one of 7,340,032
                // bytes is reported as 7.0 Мб.
                if (fileInfo.Length > MaxFileSizeBytes)
                {
                    double mb = fileInfo.Length / (1024.0 * 1024.0);
                    yield return Warning("LP06", "Большой размер файла",
                        $"Размер файла {mb:F1} Мб превышает рекомендуемый лимит 5 Мб",
                        "Оптимизируйте геометрию и удалите неиспользуемые элементы");
                }
            }
        }

        /// <summary>
        /// Errors come out in this order, and every name needs a case in GetRuleCode or it is
        /// reported as LP00.
        /// </summary>
        private static readonly string[] RequiredInstanceParams = new[]
        {
            "GP_Количество", "Р1_Сортировка", "Р1_Группирование", "GP_Этаж", "Р1_Секция"
        };

        private static string GetRuleCode(string paramName)
        {
            return paramName switch
            {
                "GP_Количество"   => "LP01",
                "Р1_Сортировка"   => "LP02",
                "Р1_Группирование" => "LP03",
                "GP_Этаж"         => "LP04",
                "Р1_Секция"       => "LP05",
                _                 => "LP00"
            };
        }
    }
}
