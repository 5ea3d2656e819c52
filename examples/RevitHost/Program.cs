// Пример хоста: делает за Revit только его часть — открывает файл семейства заглушкой Revit (stubs/RevitAPI),
// делает его активным документом и вызывает команду надстройки.
// Запуск: mono RevitHost.exe FamilyTools|FamiliesInfo [файл семейства]
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

var commands = new Dictionary<string, IExternalCommand>
{
    ["FamilyTools"] = new FamilyTools.App.FamilyToolsCommand(),
    ["FamiliesInfo"] = new FamiliesInfo.App.FamiliesInfoCommand()
};

if (args.Length == 0 || !commands.TryGetValue(args[0], out var command))
{
    Console.WriteLine("Использование: RevitHost.exe FamilyTools|FamiliesInfo [файл семейства]");
    return 2;
}

var application = new Application("2024");
var document = args.Length > 1
    ? application.OpenDocumentFile(ModelPathUtils.ConvertUserVisiblePathToModelPath(Path.GetFullPath(args[1])), new OpenOptions())
    : null;

var message = string.Empty;
var result = command.Execute(new ExternalCommandData(new UIApplication(application, document)), ref message, new ElementSet());
Console.WriteLine($"Result: {result}");
if (message.Length > 0)
    Console.WriteLine($"Message: {message}");
return result == Result.Succeeded ? 0 : 1;
