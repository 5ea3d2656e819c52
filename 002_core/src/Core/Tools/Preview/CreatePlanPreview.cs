/*
 * Makes a floor plan named 'Preview' the family's thumbnail view by duplicating an existing floor
 * plan with its detailing instead of creating a new one. Before anything changes it checks that a
 * floor-plan view type and an existing floor plan exist. Duplication, renaming, display setup,
 * connector hiding and preview assignment then all run inside one RunInTransaction call, so a
 * thrown exception rolls all of them back.
 */
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Preview
{
    public class CreatePlanPreviewTool : BaseTool
    {
        public override string Name => "Создать план превью";
        public override string Description => "Создаёт план вид 'Preview' для миниатюры семейства";
        public override ToolCategory Category => ToolCategory.Preview;

        protected override ToolResult ExecuteInternal()
        {
            var viewTypes = new FilteredElementCollector(Document)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>();
            
            var viewPlanType = viewTypes.FirstOrDefault(q =>
                q.ViewFamily == ViewFamily.FloorPlan);
            
            if (viewPlanType == null)
            {
                return ToolResult.Failure("Не найден тип плана");
            }

            var existingPlan = new FilteredElementCollector(Document)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .FirstOrDefault(q => q.ViewType == ViewType.FloorPlan);

            // The first floor plan view found is the source; with none, the tool fails without
            // opening a transaction.
            if (existingPlan == null)
            {
                return ToolResult.Failure("В семействе нет плана для дублирования");
            }

            return RunInTransaction(Name, () =>
            {
                var duplicateId = existingPlan.Duplicate(ViewDuplicateOption.WithDetailing);
                var planView = Document.GetElement(duplicateId) as ViewPlan;
                // Прежний план 'Preview' заменяется новым
                var oldPreview = new FilteredElementCollector(Document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                    .FirstOrDefault(q => q.ViewType == ViewType.FloorPlan && q.Name == "Preview");
                // Deleting any earlier floor plan named 'Preview' before the rename lets the copy
                // take that name.
                if (oldPreview != null)
                    Document.Delete(oldPreview.Id);
                planView.Name = "Preview";

                // Fine detail, shaded display with edges and hidden annotation categories are
                // applied to the copy.
                ConfigureView(planView);
                HideConnectors(planView);
                SetAsPreview(planView);

                return ToolResult.Success("Создан план 'Preview'", 1);
            });
        }

        private void ConfigureView(ViewPlan view)
        {
            view.DetailLevel = ViewDetailLevel.Fine;
            view.DisplayStyle = DisplayStyle.ShadingWithEdges;
            view.AreAnnotationCategoriesHidden = true;
        }

        /// <summary>
        /// Hides only ConnectorElement instances in this view; any error is swallowed, so the
        /// preview is still assigned afterwards.
        /// </summary>
        private void HideConnectors(ViewPlan view)
        {
            try
            {
                var connectorIds = new FilteredElementCollector(Document)
                    .OfClass(typeof(ConnectorElement))
                    .ToElementIds();
                if (connectorIds.Count > 0)
                {
                    view.HideElements(connectorIds);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs inside the caller's transaction, so the preview id change commits or rolls back
        /// together with the rest.
        /// </summary>
        private void SetAsPreview(ViewPlan view)
        {
            var settings = Document.GetDocumentPreviewSettings();
            settings.PreviewViewId = view.Id;
            settings.ForceViewUpdate(true);
        }
    }
}
