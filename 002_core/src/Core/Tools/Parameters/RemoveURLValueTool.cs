/*
 * Sets the built-in URL parameter to an empty string in each family type, inside one
 * RunInTransaction call.
 */
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Parameters
{
    /// <summary>
    /// Tool for removing URL parameter value from all types
    /// </summary>
    public class RemoveURLValueTool : BaseTool
    {
        public override string Name => "Очистить URL";
        public override string Description => "Очищает параметр URL во всех типоразмерах семейства";
        public override ToolCategory Category => ToolCategory.Parameters;

        protected override ToolResult ExecuteInternal()
        {
            return RunInTransaction(Name, () =>
            {
                var param = FamilyManager.get_Parameter(BuiltInParameter.ALL_MODEL_URL);
                
                if (param == null)
                    return ToolResult.NoChanges("Параметр URL не найден");

                var currentType = FamilyManager.CurrentType;
                var clearedCount = 0;

                foreach (FamilyType type in FamilyManager.Types)
                {
                    // FamilyManager.Set writes to the current type, so each type is made current
                    // before its value is cleared.
                    FamilyManager.CurrentType = type;
                    FamilyManager.Set(param, string.Empty);
                    // Every type is counted, whether or not its URL was already empty.
                    clearedCount++;
                }

                // Restores the type that was current before the loop.
                FamilyManager.CurrentType = currentType;

                return ToolResult.Success($"URL очищен в {clearedCount} типоразмерах", clearedCount);
            });
        }
    }
}
