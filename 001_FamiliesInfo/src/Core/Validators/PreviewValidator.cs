using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор проверки вида для миниатюры семейства
    /// </summary>
    public class PreviewValidator : BaseValidator
    {
        /// <summary>
        /// Имена видов, которые считаются "вид для миниатюры"
        /// </summary>
        private static readonly string[] PreviewViewNames = 
        { 
            "Preview", 
            "Предварительный просмотр", 
            "Thumbnail", 
            "Миниатюра" 
        };

        public override string Name => "Миниатюра";
        public override string Category => "Общие";
        public override int Priority => 15;

        /// <summary>
        /// The list is filled here, so ValidatePreviewView is enumerated at once and HasThumbnail
        /// is set when Validate is called, not later.
        /// </summary>
        public override IEnumerable<RuleViolation> Validate(Autodesk.Revit.DB.Document familyDoc, FamilyInfo familyInfo)
        {
            var violations = new List<RuleViolation>();

            // G04: Проверка наличия вида для миниатюры
            violations.AddRange(ValidatePreviewView(familyDoc, familyInfo));

            return violations;
        }

        /// <summary>
        /// G04: Проверка наличия вида для миниатюры семейства
        /// </summary>
        private IEnumerable<RuleViolation> ValidatePreviewView(Autodesk.Revit.DB.Document familyDoc, FamilyInfo familyInfo)
        {
            // Ищем вид с названием Preview/Миниатюра
            var previewView = new Autodesk.Revit.DB.FilteredElementCollector(familyDoc)
                .OfClass(typeof(Autodesk.Revit.DB.View))
                .Cast<Autodesk.Revit.DB.View>()
                .Where(v => !v.IsTemplate) // Исключаем шаблоны видов
                .FirstOrDefault(v => PreviewViewNames.Any(name => 
                    v.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));

            if (previewView == null)
            {
                // HasThumbnail is written as a side effect for both outcomes. Other code reading
                // it depends on this validator having run.
                familyInfo.HasThumbnail = false;
                
                yield return Error("G04", "Миниатюра", 
                    "Отсутствует вид Preview для миниатюры семейства",
                    "Создайте вид с названием 'Preview' для корректного отображения в браузере");
            }
            else
            {
                // Вид найден - устанавливаем флаг
                familyInfo.HasThumbnail = true;
                
                // Проверяем, есть ли видимость коннекторов на виде Preview (предупреждение)
                bool connectorsVisible = false;
                // If reading visibility throws, connectorsVisible stays false and no G05 is
                // raised.
                try
                {
                    // Connectors = category OST_Connector = -2007000
                    var connectorCategoryId = new Autodesk.Revit.DB.ElementId(
                        Autodesk.Revit.DB.BuiltInCategory.OST_Connector);
                    // GetCategoryHidden возвращает true если категория СКРЫТА
                    connectorsVisible = !previewView.GetCategoryHidden(connectorCategoryId);
                }
                catch { }

                if (connectorsVisible)
                {
                    yield return Warning("G05", "Видимость на Preview", 
                        "На виде Preview видны коннекторы. Рекомендуется скрыть",
                        "Скройте категорию 'Соединители' (Connectors) на виде Preview");
                }
            }
        }
    }
}
