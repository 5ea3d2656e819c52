/*
 * Pairs an MepDivision value with the label shown for it. ToString returns that label, so a list
 * control without a template displays the label.
 */
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// Модель отрасли для выпадающего списка
    /// </summary>
    public class DivisionItem
    {
        public MepDivision Division { get; }
        public string DisplayName { get; }

        public DivisionItem(MepDivision division, string displayName)
        {
            Division = division;
            DisplayName = displayName;
        }

        public override string ToString() => DisplayName;
    }
}
