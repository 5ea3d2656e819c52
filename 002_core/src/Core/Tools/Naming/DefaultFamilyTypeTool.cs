/*
 * Sets up a family type named "По умолчанию". A Revit task dialog lets the user choose between
 * adding a new type with that name and renaming the current type to it, and the chosen change runs
 * through RunInTransaction. Closing the dialog without choosing returns a no-changes result.
 */
using Autodesk.Revit.UI;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Naming
{
    /// <summary>
    /// Tool for creating or renaming default family type
    /// </summary>
    public class DefaultFamilyTypeTool : BaseTool
    {
        private const string TypeName = "По умолчанию";

        public override string Name => "Тип 'По умолчанию'";
        public override string Description => "Создаёт или переименовывает тип в 'По умолчанию'";
        public override ToolCategory Category => ToolCategory.Naming;

        protected override ToolResult ExecuteInternal()
        {
            var dialog = new TaskDialog(Name)
            {
                MainInstruction = "Выберите действие"
            };
            
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Создать новый тип");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Переименовать текущий тип");

            var result = dialog.Show();

            // Only the two command links lead to a change; any other dialog result, such as
            // closing it, maps to the cancel message.
            return result switch
            {
                TaskDialogResult.CommandLink1 => CreateNewType(),
                TaskDialogResult.CommandLink2 => RenameCurrentType(),
                _ => ToolResult.NoChanges("Операция отменена")
            };
        }

        private ToolResult CreateNewType()
        {
            return RunInTransaction(Name, () =>
            {
                FamilyManager.NewType(TypeName);
                // Both branches report exactly one affected type.
                return ToolResult.Success("Создан тип 'По умолчанию'", 1);
            });
        }

        private ToolResult RenameCurrentType()
        {
            return RunInTransaction(Name, () =>
            {
                // RenameCurrentType acts on whichever type is current in the family manager when
                // the tool runs.
                FamilyManager.RenameCurrentType(TypeName);
                return ToolResult.Success("Тип переименован в 'По умолчанию'", 1);
            });
        }
    }
}
