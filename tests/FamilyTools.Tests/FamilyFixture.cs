/*
 * Base class for the tool tests. Each test instance gets its own temporary folder and a Revit
 * Application, writes family JSON there to open documents, feeds dialog answers through
 * Console.In, and runs tools through MainViewModel the way the window's buttons do. Console.In and
 * Console.Out are saved at construction and restored in Dispose, which also deletes the folder.
 * The assembly attribute turns off parallel runs because those Console streams are shared by the
 * whole process.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;
using FamilyTools.UI.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FamilyTools.Tests
{
    /// <summary>Временная папка с файлами семейств; инструменты запускаются так, как их запускает окно.</summary>
    public abstract class FamilyFixture : IDisposable
    {
        private readonly TextReader _input = Console.In;
        private readonly TextWriter _output = Console.Out;

        protected FamilyFixture()
        {
            // An N-format GUID gives every test instance a folder of its own, so leftovers from
            // one test never meet another.
            Folder = Path.Combine(Path.GetTempPath(), "familytools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Revit = new Application("2024");
        }

        protected string Folder { get; }
        protected Application Revit { get; }

        /// <summary>
        /// The file name may include a subfolder or a .rvt extension, but the subfolder must
        /// already exist. The JSON text written to the file is what the opened document contains.
        /// </summary>
        protected Document Open(string json, string fileName = "Семейство.rfa")
        {
            var path = Path.Combine(Folder, fileName);
            File.WriteAllText(path, json);
            return Revit.OpenDocumentFile(ModelPathUtils.ConvertUserVisiblePathToModelPath(path), new OpenOptions());
        }

        /// <summary>Ответы на диалоги Revit (номер варианта в строке).</summary>
        protected void Answer(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines)));

        /// <summary>Запуск инструмента по имени через MainViewModel и ExecuteCommand, как кнопкой окна.</summary>
        protected static ToolResult Run(MainViewModel viewModel, string toolName)
        {
            // Run depends on the tool raising Executed synchronously inside
            // ExecuteCommand.Execute, because result is read right after that call returns.
            ToolResult? result = null;
            var tool = viewModel.Tools.Single(t => t.Name == toolName);
            tool.Executed += (_, r) => result = r;
            tool.ExecuteCommand.Execute(null);
            return result!;
        }

        /// <summary>
        /// Each call builds a fresh MainViewModel, so state never carries over between runs made
        /// this way.
        /// </summary>
        protected static ToolResult Run(Document document, string toolName) => Run(new MainViewModel(document), toolName);

        public void Dispose()
        {
            Console.SetIn(_input);
            Console.SetOut(_output);
            Directory.Delete(Folder, true);
        }
    }
}
