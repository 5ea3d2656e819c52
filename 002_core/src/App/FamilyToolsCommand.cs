/*
 * Entry point the Revit UI calls for the add-in. It takes the active document and stops with a
 * failed result when nothing is open or the document is not a family. Otherwise it opens the main
 * window modally with that document. Any exception becomes a failed result, with its message
 * returned and its full text shown.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyTools.UI.Views;

namespace FamilyTools.App
{
    /// <summary>
    /// External command for Family Tools add-in
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FamilyToolsCommand : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                // The null-conditional covers the case with no active UI document at all; that
                // case falls into the null check below.
                var document = commandData.Application.ActiveUIDocument?.Document;

                if (document == null)
                {
                    TaskDialog.Show("FamilyTools", "Нет открытого документа");
                    return Result.Failed;
                }

                if (!document.IsFamilyDocument)
                {
                    TaskDialog.Show("FamilyTools", "Открытый документ не является семейством");
                    return Result.Failed;
                }

                // Open main window
                ShowMainWindow(document);

                // Succeeded is reported once the modal window closes, whatever happened inside it.
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                TaskDialog.Show("FamilyTools Error", ex.ToString());
                return Result.Failed;
            }
        }

        // Окно WPF загружается только здесь: проверки выше не зависят от WPF
        private static void ShowMainWindow(Document document)
        {
            var mainWindow = new MainWindow(document);
            mainWindow.ShowDialog();
        }
    }
}
