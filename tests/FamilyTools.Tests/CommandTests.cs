/*
 * Drives FamilyToolsCommand through a Revit UIApplication built from the fixture's Application and
 * an optional document, and checks how MainViewModel's toast follows each tool result. Execute
 * redirects Console.Out before the command runs, so any text the command writes comes back as
 * Output. The fixture's Dispose restores the original writer afterwards.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyTools.App;
using FamilyTools.UI;
using FamilyTools.UI.ViewModels;
using Xunit;

namespace FamilyTools.Tests
{
    public class CommandTests : FamilyFixture
    {
        /// <summary>
        /// Returns three things: the command's Result, the message it set through ref (which starts
        /// empty), and everything written to Console during the call. An empty ElementSet is passed
        /// as the elements argument.
        /// </summary>
        private (Result Result, string Message, string Output) Execute(Document? document)
        {
            var output = new StringWriter();
            System.Console.SetOut(output);
            var message = string.Empty;
            var result = new FamilyToolsCommand().Execute(new ExternalCommandData(new UIApplication(Revit, document)), ref message, new ElementSet());
            return (result, message, output.ToString());
        }

        [Fact]
        public void Command_RefusesWithoutDocumentAndForProject()
        {
            var none = Execute(null);
            var project = Execute(Open("""{ "isFamily": false }""", "Проект.rvt"));

            Assert.Equal(Result.Failed, none.Result);
            Assert.Contains("Нет открытого документа", none.Output);
            Assert.Equal(Result.Failed, project.Result);
            Assert.Contains("Открытый документ не является семейством", project.Output);
        }

        [Fact]
        public void Command_WithFamilyReachesMainWindow()
        {
            // Окно WPF здесь не открывается (под Mono нет WPF): команда доходит до него и сообщает об этом
            var family = Execute(Open("{}"));

            Assert.Equal(Result.Failed, family.Result);
            Assert.Contains("PresentationFramework", family.Message);
        }

        [Fact]
        public void Toast_FollowsResultStatus()
        {
            // The family has one shared ADSK_ parameter. The first removal finds it and the second
            // finds nothing. DN renaming fails because there is no DN parameter. Together the
            // three runs produce Success, Info and Error toasts in turn.
            var viewModel = new MainViewModel(Open("""{ "parameters": [ { "name": "ADSK_Код", "shared": true } ] }"""));

            Run(viewModel, "Удалить ADSK-параметры");
            var success = (viewModel.ToastType, viewModel.ToastMessage, viewModel.IsToastVisible);
            // Hiding here shows that the next run sets IsToastVisible back to true. The third run
            // has no hide before it, so it only checks that the type and message are replaced.
            viewModel.HideToast();
            Run(viewModel, "Удалить ADSK-параметры");
            var noChanges = (viewModel.ToastType, viewModel.ToastMessage, viewModel.IsToastVisible);
            Run(viewModel, "Переименовать типы по DN");
            var failed = (viewModel.ToastType, viewModel.ToastMessage, viewModel.IsToastVisible);

            Assert.Equal((ToastType.Success, "Удалено параметров: 1", true), success);
            Assert.Equal((ToastType.Info, "ADSK-параметры не найдены", true), noChanges);
            Assert.Equal((ToastType.Error, "Параметр DN не найден", true), failed);
        }
    }
}
