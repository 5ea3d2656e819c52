/*
 * Loads a naming reference from an .xlsx workbook with ClosedXML: allowed categories with their
 * allowed types from the sheet 'Категории', and allowed manufacturer names from 'Изготовители'.
 * Load builds a NamingConfig from both sheets and sets IsLoaded. An empty path, a missing file or
 * an exception during loading replaces the config with a new NamingConfig and leaves IsLoaded
 * false. IsCategoryAllowed and IsManufacturerAllowed then do case-insensitive lookups against the
 * current config. Each sheet reader catches its own errors, so one bad sheet does not stop the
 * other from loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Реализация сервиса справочника именования с поддержкой Excel.
    /// Читает листы "Категории" и "Изготовители" из .xlsx файла.
    /// </summary>
    public class NamingService : INamingService
    {
        private readonly ILogService _logService;
        /// <summary>
        /// This is null until Load assigns it, with either the parsed config or a default one. Both
        /// lookup methods return false while it is null.
        /// </summary>
        private NamingConfig _config;
        private bool _isLoaded;

        public NamingService(ILogService logService)
        {
            _logService = logService;
        }

        public bool IsLoaded => _isLoaded;
        
        public string NamingInfo
        {
            get
            {
                if (!_isLoaded || _config == null)
                    return "Справочник не загружен";

                return $"Справочник: {_config.Categories.Count} категорий, {_config.AllowedManufacturers.Count} изготовителей";
            }
        }

        /// <summary>
        /// Загружает справочник из Excel файла (.xlsx).
        /// </summary>
        /// <param name="excelPath">Путь к Excel файлу</param>
        /// <returns>true, если загрузка успешна</returns>
        public bool Load(string excelPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(excelPath))
                {
                    _logService.Warning("NamingService: Excel path is empty");
                    LoadDefaultConfig();
                    return false;
                }

                if (!File.Exists(excelPath))
                {
                    _logService.Warning($"NamingService: Excel file not found: {excelPath}");
                    LoadDefaultConfig();
                    return false;
                }

                _logService.Info($"NamingService: Loading naming config from {excelPath}");

                // The workbook is disposed at the end of the try block, after both sheets have
                // been read into plain lists.
                using var workbook = new XLWorkbook(excelPath);

                // Загружаем категории из листа "Категории"
                var categories = LoadCategories(workbook);

                // Загружаем изготовителей из листа "Изготовители"
                var manufacturers = LoadManufacturers(workbook);

                _config = new NamingConfig
                {
                    Categories = categories,
                    AllowedManufacturers = manufacturers
                };

                // IsLoaded becomes true even when a sheet is missing. A missing sheet just
                // contributes an empty list, which shows as 0 in the log line's counts.
                _isLoaded = true;
                _logService.Info($"NamingService: Loaded {categories.Count} categories, {manufacturers.Count} manufacturers");

                return true;
            }
            catch (Exception ex)
            {
                _logService.Error($"NamingService: Failed to load Excel: {excelPath}", ex);
                // Any exception here replaces even a previously loaded config with the default
                // one.
                LoadDefaultConfig();
                return false;
            }
        }

        /// <summary>
        /// Возвращает загруженный конфиг или пустой конфиг.
        /// </summary>
        public NamingConfig GetConfig()
        {
            // Before any Load, this hands out a fresh NamingConfig without storing it, so IsLoaded
            // and the lookups are unchanged.
            return _config ?? new NamingConfig();
        }

        /// <summary>
        /// Проверяет, разрешена ли категория.
        /// </summary>
        public bool IsCategoryAllowed(string category)
        {
            if (_config == null || string.IsNullOrWhiteSpace(category))
                return false;

            // This is an exact whole-name match that ignores case: 'pipes' matches a row named
            // 'Pipes', but 'Pipe' does not.
            return _config.Categories.Any(c => 
                c.CategoryName.Equals(category, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Проверяет, разрешен ли изготовитель.
        /// </summary>
        public bool IsManufacturerAllowed(string manufacturer)
        {
            if (_config == null || string.IsNullOrWhiteSpace(manufacturer))
                return false;

            // Manufacturers use the same case-insensitive whole-name comparison as categories.
            return _config.AllowedManufacturers.Any(m => 
                m.Equals(manufacturer, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Загружает лист "Категории" из Excel файла.
        /// Ожидает структуру: столбец 1 = категория, столбец 2 = типы (через запятую).
        /// </summary>
        private List<AllowedCategory> LoadCategories(XLWorkbook workbook)
        {
            var categories = new List<AllowedCategory>();

            try
            {
                // Sheets are found by name ignoring case. A renamed sheet yields an empty list and
                // a warning, not an exception.
                var worksheet = workbook.Worksheets.FirstOrDefault(
                    ws => ws.Name.Equals("Категории", StringComparison.OrdinalIgnoreCase));

                if (worksheet == null)
                {
                    _logService.Warning("NamingService: Sheet 'Категории' not found");
                    return categories;
                }

                // Пропускаем заголовок (первая строка)
                foreach (var row in worksheet.RowsUsed().Skip(1))
                {
                    // Column A holds the category and column B its types. The first used row is
                    // skipped as a header, and rows with a blank category are ignored even if
                    // column B has types.
                    var categoryName = row.Cell(1).GetString().Trim();
                    var typesString = row.Cell(2).GetString().Trim();

                    if (string.IsNullOrWhiteSpace(categoryName))
                        continue;

                    // For example, a row 'Pipes' with 'Steel, PVC; Copper' gives AllowedTypes
                    // [Steel, PVC, Copper]. An empty column B gives an empty list.
                    var types = ParseTypes(typesString);

                    categories.Add(new AllowedCategory
                    {
                        CategoryName = categoryName,
                        AllowedTypes = types
                    });
                }
            }
            catch (Exception ex)
            {
                _logService.Error("NamingService: Failed to parse 'Категории' sheet", ex);
            }

            // Because the list is created outside the try, an exception midway returns the rows
            // parsed before it rather than nothing.
            return categories;
        }

        /// <summary>
        /// Загружает лист "Изготовители" из Excel файла.
        /// </summary>
        private List<string> LoadManufacturers(XLWorkbook workbook)
        {
            var manufacturers = new List<string>();

            try
            {
                var worksheet = workbook.Worksheets.FirstOrDefault(
                    ws => ws.Name.Equals("Изготовители", StringComparison.OrdinalIgnoreCase));

                if (worksheet == null)
                {
                    _logService.Warning("NamingService: Sheet 'Изготовители' not found");
                    return manufacturers;
                }

                // Пропускаем заголовок (первая строка)
                foreach (var row in worksheet.RowsUsed().Skip(1))
                {
                    // Only column A is read. Blank cells are skipped, and duplicate names are kept
                    // as they are.
                    var manufacturer = row.Cell(1).GetString().Trim();

                    if (!string.IsNullOrWhiteSpace(manufacturer))
                        manufacturers.Add(manufacturer);
                }
            }
            catch (Exception ex)
            {
                _logService.Error("NamingService: Failed to parse 'Изготовители' sheet", ex);
            }

            return manufacturers;
        }

        /// <summary>
        /// Парсит строку типов, разделенных запятыми, в список.
        /// </summary>
        private List<string> ParseTypes(string typesString)
        {
            if (string.IsNullOrWhiteSpace(typesString))
                return new List<string>();

            // Comma, semicolon and pipe all separate types. RemoveEmptyEntries drops empty pieces,
            // and the Trim plus Where also drops whitespace-only ones: 'A, ,B' gives [A, B].
            return typesString.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim())
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .ToList();
        }

        /// <summary>
        /// Загружает дефолтный конфиг в случае ошибки.
        /// </summary>
        private void LoadDefaultConfig()
        {
            // Resetting IsLoaded to false makes NamingInfo report that no reference is loaded.
            _config = new NamingConfig();
            _isLoaded = false;
            _logService.Info("NamingService: Using default configuration");
        }
    }
}
