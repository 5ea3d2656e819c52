/*
 * Tests the 3D and plan preview tools on a family built from JSON elements. The tools create or
 * duplicate a view named Preview, hide certain elements in it, and make it the document's preview
 * view. Family(hosting) sets FAMILY_HOSTING_BEHAVIOR, and HiddenIds reads back which element ids a
 * view hides.
 */
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;
using Xunit;

namespace FamilyTools.Tests
{
    public class PreviewToolsTests : FamilyFixture
    {
        /// <summary>
        /// Elements 20 to 22 (connector, calculation point, lines) are the ones expected to be
        /// hidden. Types 10 and 11 supply the 3D and floor plan view family types, 12 is the plan
        /// to duplicate, and 30 and 31 are extrusions that must remain.
        /// </summary>
        private static string Family(int hosting) => $$"""
            { "familyParameters": [ { "name": "FAMILY_HOSTING_BEHAVIOR", "value": "{{hosting}}" } ],
              "elements": [
                { "class": "ViewFamilyType", "id": 10, "viewFamily": "ThreeDimensional" },
                { "class": "ViewFamilyType", "id": 11, "viewFamily": "FloorPlan" },
                { "class": "ViewPlan", "id": 12, "name": "Уровень 1", "viewType": "FloorPlan" },
                { "class": "ConnectorElement", "id": 20, "shape": "Round" },
                { "class": "SpatialElementCalculationPoint", "id": 21 },
                { "class": "Element", "id": 22, "category": "OST_Lines" },
                { "class": "Extrusion", "id": 30 },
                { "class": "Extrusion", "id": 31 } ] }
            """;

        /// <summary>
        /// Filters the document's elements instead of returning HiddenElements directly, so the ids
        /// come out in element order and only ids of existing elements count.
        /// </summary>
        private static int[] HiddenIds(View view)
            => view.Document.Elements.Where(e => view.HiddenElements.Contains(e.IdValue)).Select(e => e.IdValue).ToArray();

        [Theory]
        [InlineData(0)]
        [InlineData(5)] // на основе грани: выдавливания удаляются в транзакции и возвращаются откатом
        public void Create3DPreview_CreatesHiddenConnectorsViewAndSetsPreview(int hosting)
        {
            var document = Open(Family(hosting));

            var result = Run(document, "Создать 3D превью");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            var view = new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>().Single();
            Assert.Equal("Preview", view.Name);
            Assert.Equal(ViewDetailLevel.Fine, view.DetailLevel);
            Assert.Equal(DisplayStyle.ShadingWithEdges, view.DisplayStyle);
            Assert.True(view.AreAnnotationCategoriesHidden);
            Assert.Equal(new[] { 20, 21, 22 }, HiddenIds(view));
            Assert.Equal(view.Id, document.GetDocumentPreviewSettings().PreviewViewId);
            // Both extrusions are present after the run, for hosting 5 as well as 0.
            Assert.Equal(2, new FilteredElementCollector(document).OfClass(typeof(Extrusion)).Count());
        }

        [Fact]
        public void Create3DPreview_SecondRunReplacesPreview()
        {
            var document = Open(Family(0));
            var viewModel = new UI.ViewModels.MainViewModel(document);
            Run(viewModel, "Создать 3D превью");
            // The element count is the same before and after, which shows that the second run
            // replaces the old Preview view instead of adding another one.
            var before = new FilteredElementCollector(document).ToElementIds().Count;

            var result = Run(viewModel, "Создать 3D превью");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            Assert.Equal(before, new FilteredElementCollector(document).ToElementIds().Count);
            var view = new FilteredElementCollector(document).OfClass(typeof(View3D)).Single();
            Assert.Equal("Preview", view.Name);
            Assert.Equal(view.Id, document.GetDocumentPreviewSettings().PreviewViewId);
        }

        [Fact]
        public void Create3DPreview_WithoutHostingParameter_FailsWithoutChanges()
        {
            // With no FAMILY_HOSTING_BEHAVIOR family parameter the tool fails, and no View3D is
            // left behind.
            var document = Open("""{ "elements": [ { "class": "ViewFamilyType", "viewFamily": "ThreeDimensional" } ] }""");

            var result = Run(document, "Создать 3D превью");

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Empty(new FilteredElementCollector(document).OfClass(typeof(View3D)));
        }

        [Fact]
        public void CreatePlanPreview_DuplicatesFloorPlanAsPreview_BesideThe3DPreview_AgainReplacesIt()
        {
            var document = Open(Family(0));
            Run(document, "Создать 3D превью"); // имя вида уникально только среди видов того же типа
            Run(document, "Создать план превью");

            // The second plan run must replace the first duplicate, which the list of exactly two
            // plans confirms.
            var result = Run(document, "Создать план превью");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            var plans = new FilteredElementCollector(document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().ToList();
            Assert.Equal(new[] { "Уровень 1", "Preview" }, plans.Select(p => p.Name));
            var preview = plans[1];
            Assert.Equal(ViewType.FloorPlan, preview.ViewType);
            Assert.Equal(ViewDetailLevel.Fine, preview.DetailLevel);
            // The plan preview hides only connector 20, unlike the 3D preview's 20, 21 and 22, and
            // the source plan hides nothing.
            Assert.Equal(new[] { 20 }, HiddenIds(preview));
            Assert.Empty(HiddenIds(plans[0]));
            Assert.Equal(preview.Id, document.GetDocumentPreviewSettings().PreviewViewId);
        }

        [Fact]
        public void CreatePlanPreview_WithoutFloorPlan_Fails()
        {
            // A floor plan view family type alone is not enough: a ViewPlan must exist to
            // duplicate.
            var document = Open("""{ "elements": [ { "class": "ViewFamilyType", "viewFamily": "FloorPlan" } ] }""");

            var result = Run(document, "Создать план превью");

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Equal("В семействе нет плана для дублирования", result.Message);
        }
    }
}
