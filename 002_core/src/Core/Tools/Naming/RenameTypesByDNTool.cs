/*
 * Renames each family type with a non-blank name to a numbered label built from its DN value,
 * ordered from the smallest DN to the largest. The types are collected and sorted before the
 * transaction. Inside it, each type is made current so RenameCurrentType applies to it, and the
 * original current type is restored afterward.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Naming
{
    /// <summary>
    /// Tool for renaming types by DN parameter value
    /// </summary>
    public class RenameTypesByDNTool : BaseTool
    {
        private const string ParameterName = "DN";

        public override string Name => "Переименовать типы по DN";
        public override string Description => "Переименовывает типоразмеры согласно значению параметра DN";
        public override ToolCategory Category => ToolCategory.Naming;

        protected override ToolResult ExecuteInternal()
        {
            var manager = FamilyManager;
            var dnParameter = manager.get_Parameter(ParameterName);

            if (dnParameter == null)
            {
                return ToolResult.Failure("Параметр DN не найден");
            }

            var types = manager.Types.Cast<FamilyType>()
                .Where(t => t.Name.Trim().Length > 0)
                .OrderBy(t => t.AsDouble(dnParameter))
                .ToList();

            if (types.Count == 0)
            {
                return ToolResult.NoChanges("Нет типоразмеров для переименования");
            }

            return RunInTransaction(Name, () =>
            {
                var originalType = manager.CurrentType;
                var renamedTypes = new List<string>();

                foreach (var type in types)
                {
                    var value = type.AsValueString(dnParameter);
                    // Keeps only the text before the first '.', e.g. "50.0" becomes "50", giving
                    // the name "03 - DN50" for the third of twelve types.
                    value = value.Split('.')[0];

                    var newTypeName = $"{FormatIndex(types.IndexOf(type) + 1, types.Count)} - DN{value}";
                    
                    manager.CurrentType = type;
                    
                    try
                    {
                        manager.RenameCurrentType(newTypeName);
                        // A type whose rename throws keeps its old name and is left out of the
                        // count and Details.
                        renamedTypes.Add(newTypeName);
                    }
                    catch
                    {
                        // Type name might already exist
                    }
                }

                manager.CurrentType = originalType;

                var result = ToolResult.Success(
                    $"Переименовано типоразмеров: {renamedTypes.Count}",
                    renamedTypes.Count);
                result.Details = renamedTypes;
                return result;
            });
        }

        /// <summary>
        /// Pads with one zero only when there are ten or more types: index 3 of 12 gives "03",
        /// index 10 gives "10", and index 3 of 9 gives "3".
        /// </summary>
        private static string FormatIndex(int index, int totalCount)
        {
            if (totalCount <= 9 || index >= 10)
                return index.ToString();
            return $"0{index}";
        }
    }
}
