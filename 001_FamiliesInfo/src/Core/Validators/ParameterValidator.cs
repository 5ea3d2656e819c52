/*
 * Checks a family's parameters and, as a side effect, records what it reads into FamilyInfo. It
 * stores every family parameter with its kind and current-type value, plus document, file and type
 * metadata. Validate first collects parameter info and extended info. It then gathers violations
 * for third-party shared parameters, for legacy ADSK_ parameters and for required parameters. The
 * optional services passed to the constructor decide which parameters are required and which
 * shared parameters count as approved; without them, static rules and name prefixes are used.
 * Because Validate is an iterator, all of this, including the writes into FamilyInfo, happens only
 * when the result is enumerated.
 */
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор параметров семейства
    /// </summary>
    public class ParameterValidator : BaseValidator
    {
        /// <summary>
        /// Optional. When null, required parameters come from the shared parameter service or from
        /// the static rules.
        /// </summary>
        private readonly IRegulationService? _regulationService;
        /// <summary>
        /// Optional. When loaded, it takes precedence both for the required list and for deciding
        /// whether a shared parameter is approved.
        /// </summary>
        private readonly ISharedParameterService? _sharedParameterService;

        /// <summary>
        /// Конструктор без регулирующих сервисов (для обратной совместимости)
        /// </summary>
        public ParameterValidator() : this(null, null)
        {
        }

        /// <summary>
        /// Конструктор с регулирующим сервисом (для обратной совместимости)
        /// </summary>
        public ParameterValidator(IRegulationService? regulationService) : this(regulationService, null)
        {
        }

        /// <summary>
        /// Конструктор с регулирующими сервисами
        /// </summary>
        public ParameterValidator(IRegulationService? regulationService, ISharedParameterService? sharedParameterService)
        {
            _regulationService = regulationService;
            _sharedParameterService = sharedParameterService;
        }

        public override string Name => "Параметризация";
        public override string Category => "Параметры";
        public override int Priority => 20;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Every check is gathered into this list before anything is yielded, so all collection
            // and checking finishes before the caller receives the first violation.
            var violations = new List<RuleViolation>();
            var fm = GetFamilyManager(familyDoc);

            // Without a family manager nothing is collected, and the only result is P00.
            if (fm == null)
            {
                yield return Error("P00", "Доступ к параметрам", "Не удалось получить доступ к параметрам семейства");
                yield break;
            }

            // Собираем информацию о параметрах с типами и значениями
            CollectParameterInfo(fm, familyInfo);

            // ДОПОЛНИТЕЛЬНЫЙ сбор расширенной информации о документе
            CollectExtendedInfo(familyDoc, familyInfo);

            // Найти сторонние общие параметры
            violations.AddRange(ValidateNoThirdPartyParameters(fm, familyInfo));

            // Найти параметры ADSK_*
            violations.AddRange(ValidateNoAdskParameters(fm));

            // Проверить обязательные параметры
            var requirements = GetRequiredParameters();
            // The requirements sequence is lazy. It is evaluated inside ValidateRequiredParameters
            // while AddRange enumerates, and that is when the service calls happen.
            violations.AddRange(ValidateRequiredParameters(fm, requirements));

            foreach (var v in violations)
                yield return v;
        }

        /// <summary>
        /// Appends one entry per family parameter to familyInfo.Parameters. It does not clear the
        /// list first, so each run adds a full set.
        /// </summary>
        private void CollectParameterInfo(FamilyManager fm, FamilyInfo familyInfo)
        {
            foreach (FamilyParameter fp in fm.Parameters)
            {
                var paramInfo = new FamilyParameterInfo
                {
                    Name = fp.Definition.Name,
                    IsShared = fp.IsShared,
                    IsInstance = fp.IsInstance,
                    StorageType = fp.StorageType
                };

                // Получаем GUID ТОЛЬКО для общих параметров
                if (fp.IsShared)
                {
                    // Only shared parameters have a GUID, so other entries leave
                    // SharedParameterGuid as initialized.
                    paramInfo.SharedParameterGuid = fp.GUID;
                }

                // Проверяем наличие значения для типовых параметров
                if (fm.CurrentType != null && !fp.IsInstance)
                {
                    // Values are read only for type parameters of the current type. Instance
                    // parameters keep HasValue and Value at their defaults.
                    paramInfo.HasValue = fm.CurrentType.HasValue(fp);
                    
                    // Получаем значение если есть
                    if (paramInfo.HasValue)
                    {
                        paramInfo.Value = GetParameterValue(fm, fp);
                    }
                }

                familyInfo.Parameters.Add(paramInfo);
            }
        }

        private void CollectExtendedInfo(Document familyDoc, FamilyInfo familyInfo)
        {
            // === Информация о документе ===
            familyInfo.DocumentProperties["Document.Title"] = familyDoc.Title ?? "";
            // A null title or path is stored as an empty string, so these keys always get a value.
            familyInfo.DocumentProperties["Document.PathName"] = familyDoc.PathName ?? "";
            familyInfo.DocumentProperties["Document.IsWorkshared"] = familyDoc.IsWorkshared.ToString();

            // === BasicFileInfo (метаданные файла семейства) ===
            try
            {
                // Reads the file header from the path in FamilyInfo, not from the open document.
                // If extraction throws, both keys are left out and collection continues.
                var fileInfo = BasicFileInfo.Extract(familyInfo.FilePath);
                familyInfo.DocumentProperties["SavedInVersion"] = fileInfo.SavedInVersion ?? "";
                familyInfo.DocumentProperties["Format"] = fileInfo.Format ?? "";
            }
            catch { }

            // === FamilyManager (типы семейства) ===
            var fm = familyDoc.FamilyManager;
            // Type data is recorded only when a current type exists. A family without one gets no
            // TypeCount or "Type." entries.
            if (fm?.CurrentType != null)
            {
                // Информация о типах
                familyInfo.BuiltInParameters["FamilyManager.TypeCount"] = fm.Types.Size.ToString();
                familyInfo.BuiltInParameters["FamilyManager.CurrentTypeName"] = fm.CurrentType.Name ?? "";

                // Значения типовых параметров
                foreach (FamilyParameter fp in fm.Parameters)
                {
                    if (!fp.IsInstance && fm.CurrentType.HasValue(fp))
                    {
                        var paramName = "Type." + fp.Definition.Name;
                        var value = GetParameterValueAsString(fm, fp);
                        // Each type parameter with a non-empty string form is stored under "Type."
                        // plus its name, for example "Type.Width". Parameters that read as empty
                        // are omitted.
                        if (!string.IsNullOrEmpty(value))
                            familyInfo.BuiltInParameters[paramName] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Получить значение параметра как строку
        /// </summary>
        private string GetParameterValueAsString(FamilyManager fm, FamilyParameter param)
        {
            if (fm.CurrentType == null) return "";
            
            try
            {
                // Converts the value according to its storage type. Doubles are formatted with
                // four decimals of the stored value, so 0.5 becomes "0.5000", with the decimal
                // separator of the current culture. Element ids become their integer value. A read
                // failure or an unsupported storage type gives an empty string.
                return param.StorageType switch
                {
                    StorageType.String => fm.CurrentType.AsString(param) ?? "",
                    StorageType.Integer => fm.CurrentType.AsInteger(param).ToString(),
                    StorageType.Double => fm.CurrentType.AsDouble(param)?.ToString("F4") ?? "",
                    StorageType.ElementId => fm.CurrentType.AsElementId(param)?.IntegerValue.ToString() ?? "",
                    _ => ""
                };
            }
            catch
            {
                return "";
            }
        }

        private object? GetParameterValue(FamilyManager fm, FamilyParameter param)
        {
            if (fm.CurrentType == null) return null;
            
            try
            {
                // Uses the same dispatch as the string version but keeps the typed value. Failures
                // and unsupported storage types give null.
                return param.StorageType switch
                {
                    StorageType.String => fm.CurrentType.AsString(param),
                    StorageType.Integer => fm.CurrentType.AsInteger(param),
                    StorageType.Double => fm.CurrentType.AsDouble(param),
                    StorageType.ElementId => fm.CurrentType.AsElementId(param),
                    _ => null
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes requirements from exactly one source, in this order: the loaded shared parameter
        /// service, then the regulation service's current configuration, then the static base list.
        /// A source is used as soon as it has any entries, even if filtering then leaves nothing.
        /// </summary>
        private IEnumerable<ParameterRequirement> GetRequiredParameters()
        {
            // 1. Используем SharedParameterService если доступен
            if (_sharedParameterService?.IsLoaded == true)
            {
                // Every entry from the service is treated as required and as needing a value.
                var requiredFromService = _sharedParameterService.GetRequired(MepDivision.None);
                if (requiredFromService.Count > 0)
                {
                    foreach (var p in requiredFromService)
                    {
                        yield return new ParameterRequirement(p.Name, isRequired: true, mustHaveValue: true);
                    }
                    yield break;
                }
            }

            // 2. Пробуем из IRegulationService
            if (_regulationService != null)
            {
                var config = _regulationService.GetCurrent();
                if (config.Parameters.Count > 0)
                {
                    // Only parameters whose division is None are taken, and a value is demanded
                    // only when a default value is configured. For example, a configuration whose
                    // three parameters all belong to other divisions yields no requirements and
                    // stops here, without reaching the static list.
                    foreach (var p in config.Parameters.Where(p => p.Division == MepDivision.None))
                    {
                        yield return new ParameterRequirement(
                            p.ParameterName, 
                            p.IsRequired, 
                            !string.IsNullOrEmpty(p.DefaultValue));
                    }
                    yield break;
                }
            }

            // 3. Fallback на статические правила
            foreach (var req in RequiredParameters.BaseParameters)
                yield return req;
        }

        /// <summary>
        /// Reports all parameters whose names start with "ADSK_" as one P07 error. The detail names
        /// only the first five, so seven such parameters still produce one error that lists five.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateNoAdskParameters(FamilyManager fm)
        {
            var adskParams = new List<string>();

            foreach (FamilyParameter fp in fm.Parameters)
            {
                if (fp.Definition.Name.StartsWith("ADSK_"))
                {
                    adskParams.Add(fp.Definition.Name);
                }
            }

            if (adskParams.Count > 0)
            {
                yield return Error("P07", "Параметры ADSK_*",
                    "Обнаружены устаревшие параметры ADSK_*",
                    $"Параметры: {string.Join(", ", adskParams.Take(5))}. " +
                    $"Используйте GP_* из ФОП Р1.");
            }
        }

        // Кэш для встроенных имён параметров
        private static readonly HashSet<string> BuiltInParameterNames = new()
        {
            "Система", "Марка", "Описание", "Комментарии", "URL", 
            "Изготовитель", "Модель", "Стоимость", "Код по классификатору"
        };

        /// <summary>
        /// Flags shared parameters that do not come from the approved shared parameter file,
        /// skipping the names in BuiltInParameterNames. The result is one P01 error listing at most
        /// ten names.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateNoThirdPartyParameters(FamilyManager fm, FamilyInfo familyInfo)
        {
            var thirdPartyParams = new List<string>();

            foreach (FamilyParameter fp in fm.Parameters)
            {
                // Проверяем только СОБСТВЕННЫЕ общие параметры, игнорируем встроенные
                if (fp.IsShared)
                {
                    // Пропускаем встроенные параметры без проверки GUID
                    var paramName = fp.Definition.Name;
                    if (BuiltInParameterNames.Contains(paramName))
                        continue;

                    // Теперь проверяем является ли собственный общий параметр из ФОП Р1
                    bool isFromFop = false;

                    // 1. Проверяем через SharedParameterService (если доступен)
                    if (_sharedParameterService?.IsLoaded == true)
                    {
                        // With the service loaded, a GUID match is tried first and a name match
                        // second, so a parameter with a different GUID but an approved name still
                        // passes. Without the service, only the "GP_" and "Р1_" prefixes decide.
                        if (_sharedParameterService.FindByGuid(fp.GUID) != null)
                            isFromFop = true;
                        else
                            isFromFop = _sharedParameterService.FindByName(paramName) != null;
                    }
                    else
                    {
                        // 2. Fallback: проверяем по префиксам GP_ и Р1_
                        isFromFop = paramName.StartsWith("GP_") || paramName.StartsWith("Р1_");
                    }

                    if (!isFromFop)
                    {
                        thirdPartyParams.Add(paramName);
                    }
                }
            }

            if (thirdPartyParams.Count > 0)
            {
                yield return Error("P01", "Сторонние общие параметры",
                    "Обнаружены общие параметры не из ФОП Р1",
                    $"Параметры: {string.Join(", ", thirdPartyParams.Take(10))}");
            }
        }

        /// <summary>
        /// Checks each requirement once. A missing parameter produces P02 only if it is required; a
        /// parameter that exists is checked for a value only when MustHaveValue is set.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateRequiredParameters(
            FamilyManager fm,
            IEnumerable<ParameterRequirement> requirements)
        {
            foreach (var req in requirements)
            {
                var param = GetParameter(fm, req.Name);

                if (param == null)
                {
                    if (req.IsRequired)
                    {
                        yield return Error("P02", "Отсутствует параметр",
                            $"Отсутствует обязательный параметр '{req.Name}'");
                    }
                    continue;
                }

                // Проверяем наличие значения для обязательных параметров
                if (req.MustHaveValue)
                {
                    bool hasValue = false;

                    // Проверяем значение для типовых параметров
                    if (fm.CurrentType != null && !param.IsInstance)
                    {
                        // Only a type parameter of an existing current type can be found filled.
                        // An instance parameter always leaves hasValue false here.
                        hasValue = fm.CurrentType.HasValue(param);

                        // Для строковых параметров проверяем что не пусто
                        if (hasValue && param.StorageType == StorageType.String)
                        {
                            var strValue = fm.CurrentType.AsString(param);
                            // A string that exists but is empty or whitespace counts as not
                            // filled.
                            hasValue = !string.IsNullOrWhiteSpace(strValue);
                        }
                    }

                    if (!hasValue)
                    {
                        // Three names have their own codes. Every other unfilled parameter is
                        // reported as P02, the same code used for a missing one.
                        var ruleCode = req.Name switch
                        {
                            "GP_Единица измерения" => "P03",
                            "GP_Наименование" => "P04",
                            "GP_Обозначение" => "P05",
                            _ => "P02"
                        };

                        yield return Error(ruleCode, "Не заполнен параметр",
                            $"Параметр '{req.Name}' не заполнен",
                            "Параметр должен иметь значение в типоразмере");
                    }
                }
            }
        }
    }
}
