using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для пожарных извещателей СС.
    /// Проверяет семейства пожарных извещателей согласно чек-листу ПС
    /// </summary>
    public class FireAlarmValidator : LowCurrentValidator
    {
        public override string Name => "Пожарные извещатели";
        public override int Priority => 72;

        /// <summary>
        /// Пожарные извещатели относятся к категории OST_FireAlarmDevices
        /// </summary>
        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_FireAlarmDevices
        };

        /// <summary>
        /// Results from the base low-current checks come first. Nothing runs until the sequence is
        /// enumerated.
        /// </summary>
        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Базовые проверки слаботочных устройств
            foreach (var v in base.Validate(familyDoc, familyInfo))
            {
                yield return v;
            }

            // Проверка параметра угла поворота для пожарных извещателей
            if (!HasParameter(familyDoc, ElectricalRules.FamilyRotationAngleParameter))
            {
                // All three checks here report under S08, so switching that rule off in settings
                // or the rules config hides them together.
                yield return Error("S08", "Угол поворота",
                    $"Пожарный извещатель: отсутствует параметр '{ElectricalRules.FamilyRotationAngleParameter}'");
            }

            // Проверка зоны обслуживания (рекомендуется для датчиков)
            if (!HasServiceZone(familyDoc))
            {
                yield return Warning("S08", "Зона обслуживания",
                    "Рекомендуется добавить зону обслуживания (цилиндр) для отображения радиуса действия");
            }

            // Проверка наличия типоразмеров (рекомендуется минимум 3: потолок, стена, балка)
            int typeCount = GetFamilyTypeCount(familyDoc);
            // A non-family document counts as 0 types, so it warns whenever the threshold is
            // positive.
            if (typeCount < ElectricalRules.FireAlarmRequiredTypeCount)
            {
                yield return Warning("S08", "Типоразмеры",
                    "Рекомендуется 3 типоразмера по типу размещения (потолок, стена, балка)",
                    $"Текущее количество: {typeCount}");
            }
        }
    }
}
