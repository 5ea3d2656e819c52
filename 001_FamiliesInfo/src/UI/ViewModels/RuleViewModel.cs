/*
 * Read-only row for one rule in settings: IsEnabled is read from settings once at construction, so
 * later settings changes need a new instance.
 */
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// Правило валидатора в настройках
    /// </summary>
    public class RuleViewModel
    {
        public RuleViewModel(string ruleId, string name, ValidationSettings settings)
        {
            RuleId = ruleId;
            Name = name;
            IsEnabled = settings.IsRuleEnabled(ruleId);
        }

        public string RuleId { get; }
        public string Name { get; }
        public bool IsEnabled { get; }
    }
}
