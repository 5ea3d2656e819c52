using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор семейства.
    /// </summary>
    public interface IFamilyValidator
    {
        /// <summary>Имя валидатора (ключ в настройках)</summary>
        string Name { get; }

        /// <summary>Категория правил валидатора</summary>
        string Category { get; }

        /// <summary>Порядок запуска (меньше — раньше)</summary>
        int Priority { get; }

        /// <summary>Разделы, для которых запускается валидатор</summary>
        MepDivision[] ApplicableDivisions { get; }

        /// <summary>Применим ли валидатор к категории семейства</summary>
        bool AppliesTo(BuiltInCategory category);

        /// <summary>Проверить семейство</summary>
        IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo);
    }
}
