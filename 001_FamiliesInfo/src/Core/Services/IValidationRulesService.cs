using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис правил валидации (validation-rules.json).
    /// </summary>
    public interface IValidationRulesService
    {
        /// <summary>
        /// Only loading is exposed here. SaveRules and ResetToDefaults exist only on the class.
        /// </summary>
        ValidationRulesConfig LoadRules();
    }
}
