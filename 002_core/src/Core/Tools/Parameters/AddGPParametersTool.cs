using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Parameters
{
    /// <summary>
    /// Tool for adding GP parameters from shared parameter file
    /// </summary>
    public class AddGPParametersTool : BaseTool
    {
        /// <summary>
        /// Caches shared-file groups by name. A group that is not found is not cached, so it is
        /// looked up again on each request.
        /// </summary>
        private readonly Dictionary<string, DefinitionGroup> _definitionGroups = new();
        private readonly List<string> _createdParameters = new();
        private readonly List<string> _replacedParameters = new();
        /// <summary>
        /// Maps each created parameter name to the formula it was seeded with. It is read only when
        /// the report is built, and Add throws on a repeated name.
        /// </summary>
        private readonly Dictionary<string, string?> _formulaValues = new();
        private DefinitionFile? _definitionFile;

        /// <summary>
        /// One GP parameter to ensure: its name, its group in the shared file, whether it is an
        /// instance parameter, its family group, and an optional seed formula.
        /// </summary>
        private class SharedParameterOption
        {
            public SharedParameterOption(string name, bool isInstance, BuiltInParameterGroup parameterGroup)
            {
                Name = name;
                IsInstance = isInstance;
                ParameterGroup = parameterGroup;
                // Every option reads its definition from this group of the shared parameter file
                // unless it is overridden.
                Group = "02.00 Общие инженерные";
                // By default a seed formula is removed right after it is set, so the parameter is
                // left without a formula.
                IsFormulaCleared = true;
            }

            public string Name { get; set; }
            public string Group { get; set; }
            public bool IsInstance { get; set; }
            public bool IsFormulaCleared { get; set; }
            public BuiltInParameterGroup ParameterGroup { get; set; }
            public string FormulaValue { get; set; } = string.Empty;
        }

        public override string Name => "Добавить GP-параметры";
        public override string Description => "Добавляет отсутствующие GP-параметры из файла общих параметров (ФОП R1)";
        public override ToolCategory Category => ToolCategory.Parameters;

        protected override ToolResult ExecuteInternal()
        {
            // Окно переиспользует инструмент: результаты прошлого запуска не переносятся
            _definitionGroups.Clear();
            _createdParameters.Clear();
            _replacedParameters.Clear();
            _formulaValues.Clear();

            // A null result ends the run before any transaction is started.
            _definitionFile = Document.Application.OpenSharedParameterFile();
            
            if (_definitionFile == null)
            {
                return ToolResult.Failure("Не удалось открыть файл общих параметров");
            }

            var options = GetParameterOptions();

            return RunInTransaction(Name, () =>
            {
                foreach (var option in options)
                {
                    var group = GetDefinitionGroup(option.Group);
                    
                    // A name that is missing from the shared file, or that is not an external
                    // definition, is skipped and does not appear in the report.
                    if (group?.Definitions[option.Name] is not ExternalDefinition definition)
                        continue;

                    // Matching is by name only. An existing parameter is never re-added; only its
                    // family group is checked.
                    var existingParameter = FamilyManager.get_Parameter(option.Name);

                    if (existingParameter != null)
                    {
                        if (existingParameter.Definition.ParameterGroup != option.ParameterGroup)
                        {
                            // Изменить группу параметра
                            var tempName = $"{option.Name}_NS";
                            // The first call turns it into a non-shared parameter named
                            // "<name>_NS" in the target group. The second binds it back to the
                            // shared definition, so the name returns and the group changes.
                            // Instance or type kind is kept from the existing parameter, not taken
                            // from the option.
                            var replacedParameter = FamilyManager.ReplaceParameter(
                                existingParameter, 
                                tempName, 
                                option.ParameterGroup, 
                                existingParameter.IsInstance);
                            
                            FamilyManager.ReplaceParameter(
                                replacedParameter, 
                                definition, 
                                option.ParameterGroup, 
                                replacedParameter.IsInstance);
                            
                            _replacedParameters.Add(option.Name);
                        }
                    }
                    else
                    {
                        var parameter = FamilyManager.AddParameter(
                            definition, 
                            option.ParameterGroup, 
                            option.IsInstance);
                        
                        _createdParameters.Add(option.Name);

                        if (!string.IsNullOrEmpty(option.FormulaValue))
                        {
                            // Set first, then removed when IsFormulaCleared is true. Only options
                            // with IsFormulaCleared false keep the formula on the parameter.
                            FamilyManager.SetFormula(parameter, option.FormulaValue);
                            
                            if (option.IsFormulaCleared)
                            {
                                FamilyManager.SetFormula(parameter, null);
                            }
                            
                            // Option names are unique and the dictionary is cleared on every run,
                            // so Add never sees a duplicate.
                            _formulaValues.Add(option.Name, option.FormulaValue);
                        }
                    }
                }

                return BuildResult();
            });
        }

        /// <summary>
        /// Returns null when no file is open or the group does not exist.
        /// </summary>
        private DefinitionGroup? GetDefinitionGroup(string name)
        {
            if (!_definitionGroups.ContainsKey(name))
            {
                var group = _definitionFile?.Groups[name];
                if (group == null)
                    return null;
                 
                _definitionGroups.Add(name, group);
            }
            
            return _definitionGroups[name];
        }

        /// <summary>
        /// Returns NoChanges when nothing was created or regrouped. Otherwise details list created
        /// names first (with " = formula" if seeded), then regrouped names prefixed "[изм]". The
        /// count is the sum, e.g. 3 created plus 1 regrouped gives 4.
        /// </summary>
        private ToolResult BuildResult()
        {
            if (_createdParameters.Count == 0 && _replacedParameters.Count == 0)
            {
                return ToolResult.NoChanges("Все GP-параметры уже существуют");
            }

            var details = new List<string>();
            var message = new System.Text.StringBuilder();

            if (_createdParameters.Count > 0)
            {
                _createdParameters.Sort();
                message.AppendLine($"Создано параметров: {_createdParameters.Count}");
                
                foreach (var param in _createdParameters)
                {
                    var detail = param;
                    if (_formulaValues.ContainsKey(param))
                    {
                        detail += $" = {_formulaValues[param]}";
                    }
                    details.Add(detail);
                }
            }

            if (_replacedParameters.Count > 0)
            {
                _replacedParameters.Sort();
                message.AppendLine($"Изменена группа: {_replacedParameters.Count}");
                details.AddRange(_replacedParameters.Select(p => $"[изм] {p}"));
            }

            var result = ToolResult.Success(
                message.ToString().TrimEnd(),
                _createdParameters.Count + _replacedParameters.Count);
            result.Details = details;
            return result;
        }

        /// <summary>
        /// List order is the order of addition. GP_Наименование must come before GP_Наименование
        /// экземпляра, whose kept formula refers to it. INVALID puts a parameter in Revit's Other
        /// group.
        /// </summary>
        private SharedParameterOption[] GetParameterOptions()
        {
            return new[]
            {
                new SharedParameterOption("GP_Единица измерения", false, BuiltInParameterGroup.PG_CONSTRUCTION)
                {
                    // The escaped quotes make this a text literal in the formula.
                    FormulaValue = "\"шт.\""
                },
                new SharedParameterOption("GP_Наименование", false, BuiltInParameterGroup.PG_CONSTRUCTION),
                new SharedParameterOption("GP_Наименование экземпляра", true, BuiltInParameterGroup.PG_CONSTRUCTION)
                {
                    FormulaValue = "GP_Наименование",
                    IsFormulaCleared = false
                },
                new SharedParameterOption("GP_Количество", true, BuiltInParameterGroup.INVALID)
                {
                    FormulaValue = "1"
                },
                new SharedParameterOption("GP_Масса", false, BuiltInParameterGroup.PG_CONSTRUCTION),
                new SharedParameterOption("GP_Завод изготовитель", false, BuiltInParameterGroup.PG_CONSTRUCTION),
                new SharedParameterOption("GP_Код оборудования", false, BuiltInParameterGroup.PG_CONSTRUCTION),
                new SharedParameterOption("GP_Обозначение", false, BuiltInParameterGroup.PG_CONSTRUCTION),
                new SharedParameterOption("Система", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("Р1_Сортировка", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("GP_Марка", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("Р1_Группирование", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("GP_Этаж", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("Р1_Секция", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("Р1_Сортировка_Новый", true, BuiltInParameterGroup.INVALID),
                new SharedParameterOption("GP_Количество_Новый", true, BuiltInParameterGroup.INVALID)
                {
                    FormulaValue = "1"
                },
            };
        }
    }
}
