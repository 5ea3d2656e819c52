/*
 * Builds an isometric 3D view named 'Preview' and makes it the family's thumbnail view.
 * ExecuteInternal picks the first 3D view type and reads the hosting behavior, then works inside
 * one TransactionGroup. It creates the view in its own transaction and collects the ids to hide;
 * for face-hosted families this probes extrusions in a transaction that is rolled back. A last
 * transaction hides those ids and points the preview settings at the view, and Assimilate merges
 * the committed transactions into a single undo step. Exceptions are left to BaseTool.Execute,
 * which turns them into a Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Preview
{
    public class Create3DPreviewTool : BaseTool
    {
        public override string Name => "Создать 3D превью";
        public override string Description => "Создаёт 3D вид 'Preview' для миниатюры семейства";
        public override ToolCategory Category => ToolCategory.Preview;

        protected override ToolResult ExecuteInternal()
        {
            var viewTypes = new FilteredElementCollector(Document)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>();
            
            // The first match wins; with no 3D view family type the tool fails before any
            // transaction is opened.
            var view3DType = viewTypes.FirstOrDefault(q =>
                q.ViewFamily == ViewFamily.ThreeDimensional);
            
            if (view3DType == null)
            {
                return ToolResult.Failure("Не найден тип 3D вида");
            }

            // The hosting behavior decides further down whether extrusions are probed.
            var hostingBehavior = GetHostingBehavior();

            using (var transGroup = new TransactionGroup(Document, Name))
            {
                transGroup.Start();

                var view3D = CreateView(view3DType.Id);
                
                var hiddenIds = GetHiddenElementIds(hostingBehavior);

                // отдельная транзакция для изменений вида
                using (var t = new Transaction(Document, "SetPreviewAndHideElements"))
                {
                    t.Start();
                    // A failure in HideElements is swallowed, so the view is still set as the
                    // preview and the transaction still commits.
                    try
                    {
                        if (hiddenIds.Count > 0)
                        {
                            view3D.HideElements(hiddenIds);
                        }
                    }
                    catch { }

                    // The preview id change is made in the same transaction as the hiding, so both
                    // commit together.
                    Document.GetDocumentPreviewSettings().PreviewViewId = view3D.Id;
                    Document.GetDocumentPreviewSettings().ForceViewUpdate(true);
                    t.Commit();
                }

                transGroup.Assimilate();
                return ToolResult.Success("Создан 3D вид 'Preview'", 1);
            }
        }

        /// <summary>
        /// Reads the owner family's hosting parameter as an integer and casts it straight to the
        /// enum.
        /// </summary>
        private FamilyHostingBehavior GetHostingBehavior()
        {
            return (FamilyHostingBehavior)Document.OwnerFamily
                .get_Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR)
                .AsInteger();
        }

        private View3D CreateView(ElementId viewFamilyTypeId)
        {
            using (var t = new Transaction(Document, "CreateView"))
            {
                t.Start();
                var view3D = View3D.CreateIsometric(Document, viewFamilyTypeId);
                // Прежний вид 'Preview' заменяется новым
                var oldPreview = new FilteredElementCollector(Document).OfClass(typeof(View3D)).FirstOrDefault(q => q.Name == "Preview");
                // Deleting any existing 3D view named 'Preview' before the rename lets the new
                // view take that name.
                if (oldPreview != null)
                    Document.Delete(oldPreview.Id);
                view3D.Name = "Preview";
                view3D.DetailLevel = ViewDetailLevel.Fine;
                view3D.DisplayStyle = DisplayStyle.ShadingWithEdges;
                view3D.AreAnnotationCategoriesHidden = true;
                t.Commit();
                return view3D;
            }
        }

        /// <summary>
        /// Gathers connector elements, spatial element calculation points and anything in the Lines
        /// category, matched by a single OR filter over the whole document.
        /// </summary>
        private ICollection<ElementId> GetHiddenElementIds(FamilyHostingBehavior behavior)
        {
            var hiddenIds = new List<ElementId>();

            var logicalFilter = new LogicalOrFilter(
                new ElementMulticlassFilter(new List<Type>
                {
                    typeof(ConnectorElement),
                    typeof(SpatialElementCalculationPoint)
                }),
                new ElementCategoryFilter(BuiltInCategory.OST_Lines)
            );
            
            hiddenIds.AddRange(new FilteredElementCollector(Document)
                .WherePasses(logicalFilter)
                .ToElementIds());

            // Only face-hosted families get the extrusion probe. Extrusions are deleted one by one
            // in ascending id order, and the first one whose deletion throws is added to the
            // hidden list and stops the loop. For ids 101, 205 and 310, if deleting 205 throws,
            // 205 is hidden and 310 is never tried. The rollback afterwards restores every
            // extrusion that was deleted.
            if (behavior == FamilyHostingBehavior.Face)
            {
                // Удаляем Extrusion временно в транзакции, затем откат
                using (var transaction = new Transaction(Document, "GetHiddenElementIds"))
                {
                    transaction.Start();
                    var extrusionIds = new FilteredElementCollector(Document)
                        .OfClass(typeof(Extrusion))
                        .ToElementIds()
                        .OrderBy(q => q.IntegerValue)
                        .ToList();

                    foreach (var extrusionId in extrusionIds)
                    {
                        try
                        {
                            Document.Delete(extrusionId);
                        }
                        catch
                        {
                            // Если не удалось удалить - добавляем в hiddenIds
                            hiddenIds.Add(extrusionId);
                            break;
                        }
                    }

                    // Откатываем удаление, чтобы сохранить Extrusion в семействе
                    transaction.RollBack();
                }
            }

            return hiddenIds;
        }
    }
}
