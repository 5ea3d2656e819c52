/*
 * Lists the family's shared parameters by name, sorted with the default string comparer and
 * numbered from 01. It shows them in a Revit task dialog and returns the same lines as Details. It
 * only reads parameters and does not call RunInTransaction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Parameters
{
    /// <summary>
    /// Tool for showing shared parameters
    /// </summary>
    public class SharedParametersTool : BaseTool
    {
        public override string Name => "Общие параметры";
        public override string Description => "Показывает список общих (shared) параметров семейства";
        public override ToolCategory Category => ToolCategory.Parameters;

        protected override ToolResult ExecuteInternal()
        {
            var names = FamilyManager.Parameters.Cast<FamilyParameter>()
                .Where(p => p.IsShared)
                .Select(p => p.Definition.Name)
                .OrderBy(n => n)
                .ToList();

            if (names.Count == 0)
                return ToolResult.NoChanges("Общие параметры отсутствуют");

            var details = new List<string>();
            for (var i = 0; i < names.Count; i++)
            {
                // PadLeft pads to two digits only: 1 gives "01", 12 stays "12", 100 stays "100".
                var num = (i + 1).ToString().PadLeft(2, '0');
                details.Add($"{num} ✦ {names[i]}");
            }

            var result = ToolResult.Success(
                $"Найдено параметров: {names.Count}",
                names.Count);
            result.Details = details;

            // The dialog blocks until closed, so the result is returned only after the user
            // dismisses the list.
            ShowParameterList(details);

            return result;
        }

        private void ShowParameterList(List<string> details)
        {
            var dialog = new Autodesk.Revit.UI.TaskDialog(Name)
            {
                MainInstruction = "Общие параметры семейства",
                MainContent = string.Join(System.Environment.NewLine, details)
            };
            dialog.Show();
        }
    }
}
