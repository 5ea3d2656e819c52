/*
 * Reads the regulations for MEP families from an Excel workbook with ClosedXML and keeps the
 * resulting RegulationConfig as the service's current state. Load opens the workbook and runs five
 * sheet readers in a fixed order, each filling one section of a new config. A missing sheet is
 * skipped and leaves that section as a new RegulationConfig starts it. A blank or absent path, or
 * any exception while reading, swaps in a freshly built default config and clears the loaded flag.
 * GetCurrent, IsLoaded and RegulationInfo read the shared _current and _isLoaded fields, which
 * only Load replaces after construction.
 */
using System;
using System.IO;
using System.Text;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Реализация сервиса регламента
    /// </summary>
    public class RegulationService : IRegulationService
    {
        private readonly ILogService _logService;
        /// <summary>
        /// Never null: the constructor sets it to the defaults and every exit from Load assigns it
        /// again.
        /// </summary>
        private RegulationConfig _current;
        /// <summary>
        /// True only after a workbook was read to the end; false for the built-in fallback.
        /// </summary>
        private bool _isLoaded;

        public RegulationService(ILogService logService)
        {
            _logService = logService;
            _current = CreateDefaultConfig();
            _isLoaded = false;
        }

        public bool IsLoaded => _isLoaded;

        /// <summary>
        /// Before a successful load this shows a fixed label rather than the default config's own
        /// info string.
        /// </summary>
        public string RegulationInfo => _isLoaded
            ? _current.GetInfoString()
            : "Регламент по умолчанию";

        public RegulationConfig Load(string filePath)
        {
            // A null, blank or nonexistent path resets to the defaults without logging, so a
            // config loaded earlier is dropped too.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                _current = CreateDefaultConfig();
                _isLoaded = false;
                return _current;
            }

            try
            {
                // The using declaration disposes the workbook when the try block exits, including
                // when an exception jumps to the catch.
                using var workbook = new XLWorkbook(filePath);
                // Sheets fill this local object, and it becomes _current only after all five
                // readers finish, so a failure partway never leaves a half-filled config as
                // current.
                var config = new RegulationConfig();

                // Загружаем метаданные
                LoadMetaSheet(workbook, config);

                // Загружаем параметры
                LoadParametersSheet(workbook, config);

                // Загружаем коннекторы
                LoadConnectorsSheet(workbook, config);

                // Загружаем типы деталей
                LoadDetailTypesSheet(workbook, config);

                // Загружаем лимиты
                LoadFileLimitsSheet(workbook, config);

                _current = config;
                _isLoaded = true;
                return _current;
            }
            catch (Exception ex)
            {
                // On failure the previous config is not kept; the defaults replace it and IsLoaded
                // becomes false.
                _logService.Error($"RegulationService: Failed to load Excel: {filePath}", ex);
                _current = CreateDefaultConfig();
                _isLoaded = false;
                return _current;
            }
        }

        /// <summary>
        /// Before any Load this returns the default config built in the constructor.
        /// </summary>
        public RegulationConfig GetCurrent()
        {
            return _current;
        }

        private void LoadMetaSheet(XLWorkbook workbook, RegulationConfig config)
        {
            if (!workbook.TryGetWorksheet("Meta", out var sheet))
                return;

            // Only rows 2 to 10 are read, with row 1 treated as a header, so keys below row 10 are
            // ignored. Keys match case-insensitively in Russian or English, unknown keys are
            // skipped, and a repeated key overwrites the earlier one.
            for (int row = 2; row <= 10; row++)
            {
                var key = sheet.Cell(row, 1).GetString()?.Trim();
                var value = sheet.Cell(row, 2).GetString()?.Trim();

                if (string.IsNullOrEmpty(key))
                    continue;

                switch (key.ToLowerInvariant())
                {
                    case "версия":
                    case "version":
                        // "1.0" is substituted only when the value is null.
                        config.Version = value ?? "1.0";
                        break;
                    case "дата":
                    case "date":
                        // An unparseable date leaves config.Date unchanged; parsing uses the
                        // current culture.
                        if (DateTime.TryParse(value, out var date))
                            config.Date = date;
                        break;
                    case "описание":
                    case "description":
                        config.Description = value ?? config.Description;
                        break;
                }
            }
        }

        private void LoadParametersSheet(XLWorkbook workbook, RegulationConfig config)
        {
            if (!workbook.TryGetWorksheet("Parameters", out var sheet))
                return;

            // LastRowUsed is null for an empty sheet, which gives lastRow 1, so the loop does not
            // run. Rows with an empty parameter name are skipped, so gaps between rows are
            // allowed.
            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;

            for (int row = 2; row <= lastRow; row++)
            {
                var division = sheet.Cell(row, 1).GetString()?.Trim();
                var paramName = sheet.Cell(row, 2).GetString()?.Trim();
                var required = sheet.Cell(row, 3).GetString()?.Trim();
                var defaultValue = sheet.Cell(row, 4).GetString()?.Trim();
                var description = sheet.Cell(row, 5).GetString()?.Trim();

                if (string.IsNullOrEmpty(paramName))
                    continue;

                // Example: the row "ОВ | GP_Расход воздуха | нет" gives Division HVAC and
                // IsRequired false. A blank third column makes the parameter required.
                var rule = new ParameterRule
                {
                    Division = ParseDivision(division),
                    ParameterName = paramName,
                    IsRequired = ParseBool(required, true),
                    DefaultValue = defaultValue,
                    Description = description
                };

                config.Parameters.Add(rule);
            }
        }

        private void LoadConnectorsSheet(XLWorkbook workbook, RegulationConfig config)
        {
            if (!workbook.TryGetWorksheet("Connectors", out var sheet))
                return;

            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;

            for (int row = 2; row <= lastRow; row++)
            {
                var division = sheet.Cell(row, 1).GetString()?.Trim();
                var category = sheet.Cell(row, 2).GetString()?.Trim();
                var systemClass = sheet.Cell(row, 3).GetString()?.Trim();
                var flowDirection = sheet.Cell(row, 4).GetString()?.Trim();
                var flowConfig = sheet.Cell(row, 5).GetString()?.Trim();

                // Category is the only mandatory column here. Empty optional columns are stored as
                // null rather than as empty strings.
                if (string.IsNullOrEmpty(category))
                    continue;

                var rule = new ConnectorRule
                {
                    Division = ParseDivision(division),
                    Category = category,
                    SystemClassification = string.IsNullOrEmpty(systemClass) ? null : systemClass,
                    FlowDirection = string.IsNullOrEmpty(flowDirection) ? null : flowDirection,
                    FlowConfiguration = string.IsNullOrEmpty(flowConfig) ? null : flowConfig
                };

                config.Connectors.Add(rule);
            }
        }

        private void LoadDetailTypesSheet(XLWorkbook workbook, RegulationConfig config)
        {
            if (!workbook.TryGetWorksheet("DetailTypes", out var sheet))
                return;

            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;

            for (int row = 2; row <= lastRow; row++)
            {
                var division = sheet.Cell(row, 1).GetString()?.Trim();
                var category = sheet.Cell(row, 2).GetString()?.Trim();
                var detailType = sheet.Cell(row, 3).GetString()?.Trim();

                // A row needs both a category and a detail type; if either is empty, the row is
                // skipped.
                if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(detailType))
                    continue;

                var rule = new DetailTypeRule
                {
                    Division = ParseDivision(division),
                    Category = category,
                    DetailType = detailType
                };

                config.DetailTypes.Add(rule);
            }
        }

        private void LoadFileLimitsSheet(XLWorkbook workbook, RegulationConfig config)
        {
            if (!workbook.TryGetWorksheet("FileLimits", out var sheet))
                return;

            // Uses the same fixed window of rows 2 to 10 as the Meta sheet.
            for (int row = 2; row <= 10; row++)
            {
                var key = sheet.Cell(row, 1).GetString()?.Trim();
                var value = sheet.Cell(row, 2).GetString()?.Trim();

                if (string.IsNullOrEmpty(key))
                    continue;

                switch (key.ToLowerInvariant())
                {
                    case "maxfilesize":
                        // A value that does not parse as a double in the current culture leaves
                        // the limit unchanged.
                        if (double.TryParse(value, out var maxMB))
                            config.Limits.MaxFileSizeMB = maxMB;
                        break;
                    // "revitversion" and "minrevitversion" both set MinRevitVersion. A non-integer
                    // value is ignored.
                    case "revitversion":
                    case "minrevitversion":
                        if (int.TryParse(value, out var revitVer))
                            config.Limits.MinRevitVersion = revitVer;
                        break;
                }
            }
        }

        /// <summary>
        /// Matching is case-insensitive because the value is upper-cased first, so "ов" and "hvac"
        /// both give HVAC. Empty or unrecognized text gives MepDivision.None.
        /// </summary>
        private MepDivision ParseDivision(string value)
        {
            if (string.IsNullOrEmpty(value))
                return MepDivision.None;

            return value.ToUpperInvariant() switch
            {
                "HVAC" or "ОВ" => MepDivision.HVAC,
                "ВК" or "PLUMBING" => MepDivision.Plumbing,
                "ЭЛ" or "ELECTRICAL" => MepDivision.Electrical,
                "СС" or "LOWCURRENT" => MepDivision.LowCurrent,
                _ => MepDivision.None
            };
        }

        /// <summary>
        /// Russian and English yes/no words and 1/0 are recognized after lower-casing. Anything
        /// else, such as "maybe", falls back to defaultValue, as an empty value does.
        /// </summary>
        private bool ParseBool(string value, bool defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            return value.ToLowerInvariant() switch
            {
                "true" or "да" or "yes" or "1" => true,
                "no" or "нет" or "false" or "0" => false,
                _ => defaultValue
            };
        }

        /// <summary>
        /// A new instance is built on each call, so each fallback gets its own lists. It holds
        /// fixed metadata and seven parameter rules.
        /// </summary>
        private RegulationConfig CreateDefaultConfig()
        {
            var config = new RegulationConfig
            {
                Version = "1.0",
                Date = new DateTime(2026, 1, 15),
                Description = "Регламент по созданию семейств MEP (по умолчанию)"
            };

            // Добавляем стандартные параметры
            AddDefaultParameters(config);

            return config;
        }

        private void AddDefaultParameters(RegulationConfig config)
        {
            // These four are added with Division None, the same value ParseDivision gives for a
            // blank division cell, and all of them are marked required.
            var commonParams = new[] { "GP_Наименование", "GP_Обозначение", "GP_Код изделия", "GP_Завод-изготовитель" };
            foreach (var p in commonParams)
            {
                config.Parameters.Add(new ParameterRule
                {
                    Division = MepDivision.None,
                    ParameterName = p,
                    IsRequired = true
                });
            }

            // ОВ-специфичные
            config.Parameters.Add(new ParameterRule
            {
                Division = MepDivision.HVAC,
                ParameterName = "GP_Расход воздуха",
                IsRequired = false,
                Description = "Расход воздуха м³/ч"
            });

            // ВК-специфичные
            config.Parameters.Add(new ParameterRule
            {
                Division = MepDivision.Plumbing,
                ParameterName = "GP_Диаметр подключения",
                IsRequired = false,
                Description = "DN подключения"
            });

            // ЭЛ-специфичные
            config.Parameters.Add(new ParameterRule
            {
                Division = MepDivision.Electrical,
                ParameterName = "GP_Мощность",
                IsRequired = false,
                Description = "Электрическая мощность"
            });
        }
    }
}
