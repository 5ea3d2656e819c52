/*
 * Removes each family parameter whose name contains "ADSK" inside one RunInTransaction call and
 * reports the removed names. The match uses case-sensitive String.Contains, so a name with "adsk"
 * is kept.
 */
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Parameters
{
    /// <summary>
    /// Tool for removing ADSK parameters from family
    /// </summary>
    public class RemoveADSKParametersTool : BaseTool
    {
        public override string Name => "Удалить ADSK-параметры";
        public override string Description => "Удаляет все параметры, содержащие в имени 'ADSK'";
        public override ToolCategory Category => ToolCategory.Parameters;

        protected override ToolResult ExecuteInternal()
        {
            return RunInTransaction(Name, () =>
            {
                var removedParams = new List<string>();
                // Matches are collected first so FamilyManager.Parameters is not changed while it
                // is being enumerated.
                var parametersToRemove = new List<FamilyParameter>();

                foreach (FamilyParameter param in FamilyManager.Parameters)
                {
                    if (param.Definition.Name.Contains("ADSK"))
                        parametersToRemove.Add(param);
                }

                foreach (var param in parametersToRemove)
                {
                    // The name is read before removal, while the parameter is still in the family.
                    var name = param.Definition.Name;
                    FamilyManager.RemoveParameter(param);
                    removedParams.Add(name);
                }

                // An empty match list yields NoChanges rather than a success with count 0.
                if (removedParams.Count == 0)
                    return ToolResult.NoChanges("ADSK-параметры не найдены");

                var result = ToolResult.Success(
                    $"Удалено параметров: {removedParams.Count}",
                    removedParams.Count);
                result.Details = removedParams;
                return result;
            });
        }
    }
}
