/*
 * Writes one worksheet in which each row is a family and each column a property: three base
 * columns, then document properties, then regular and built-in parameters, then connector details.
 * BuildSheet first derives the full column list from all families and writes the header row.
 * PopulateDataRow then fills each family's row in the same column order, so the header list and
 * the row writer must stay in step; a column added to one but not the other shifts every cell
 * after it. Document-property and built-in headers carry "[Doc] " and "[BI] " prefixes, which the
 * row writer strips to look up values. Striping, borders, widths and an auto-filter are applied
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Построитель матрицы параметров семейств
    /// Создает Excel лист с параметрами всех семейств
    /// </summary>
    public class ParameterMatrixBuilder
    {
        /// <summary>
        /// Caps the number of connector detail blocks. A family with more connectors still shows
        /// its full count in the count column, but only its first four connectors get detail
        /// columns.
        /// </summary>
        private const int MaxConnectors = 4; // Максимум коннекторов для отображения

        /// <summary>
        /// Создает лист с матрицей параметров
        /// </summary>
        /// <param name="workbook">Excel workbook</param>
        /// <param name="sheetName">Название листа</param>
        /// <param name="families">Список семейств</param>
        public void BuildSheet(XLWorkbook workbook, string sheetName, List<FamilyInfo> families)
        {
            // A null workbook or blank name throws. Null or empty families returns without adding
            // a sheet, so the workbook may end up without a sheet of that name.
            if (workbook == null)
                throw new ArgumentNullException(nameof(workbook));
            if (string.IsNullOrWhiteSpace(sheetName))
                throw new ArgumentException("Sheet name cannot be empty", nameof(sheetName));
            if (families == null || !families.Any())
                return; // Пустой лист не создаем

            var sheet = workbook.Worksheets.Add(sheetName);

            // Собираем все уникальные имена параметров
            var uniqueParams = CollectUniqueParameterNames(families);
            
            // Формируем заголовки колонок
            var columns = BuildColumnHeaders(families, uniqueParams);
            
            // Создаем заголовок
            CreateHeaderRow(sheet, columns);
            
            // Закрепляем первую строку
            sheet.SheetView.FreezeRows(1);
            
            // Заполняем данные по семействам
            int currentRow = 2; // Начинаем со второй строки
            // Each family takes one row starting at row 2; after the loop currentRow is one past
            // the last data row.
            foreach (var family in families)
            {
                PopulateDataRow(sheet, currentRow, family, columns, uniqueParams);
                currentRow++;
            }
            
            // Применяем современное оформление
            ExcelStyleHelper.ApplyAlternatingRows(sheet, 2, currentRow - 1);
            
            // Границы таблицы
            if (currentRow > 2)
            {
                // Spans the header row through the last data row across all columns: 3 families
                // and 40 columns give rows 1–4, columns 1–40.
                var dataRange = sheet.Range(1, 1, currentRow - 1, columns.Count);
                ExcelStyleHelper.ApplyTableBorders(dataRange);
            }
            
            // Автоподбор ширины
            ExcelStyleHelper.AutoFitColumns(sheet, 8, 40);
            
            // Автофильтр для удобства работы
            if (currentRow > 2)
            {
                // RangeUsed includes the header, so the filter drop-downs sit on row 1.
                sheet.RangeUsed().SetAutoFilter();
            }
        }

        /// <summary>
        /// Собирает все уникальные имена параметров из всех семейств
        /// </summary>
        private List<string> CollectUniqueParameterNames(List<FamilyInfo> families)
        {
            // The set collapses a name shared by several families into one column. The comparison
            // is case-sensitive, so "Width" and "width" become two columns.
            var uniqueNames = new HashSet<string>();
            
            foreach (var family in families)
            {
                // Обычные параметры
                foreach (var param in family.Parameters)
                {
                    // Regular parameters with blank names are skipped; built-in keys get no such
                    // check.
                    if (!string.IsNullOrWhiteSpace(param.Name))
                    {
                        uniqueNames.Add(param.Name);
                    }
                }

                // BuiltIn параметры (с префиксом)
                foreach (var paramName in family.BuiltInParameters.Keys)
                {
                    // The prefix keeps a built-in and a regular parameter with the same name in
                    // separate columns, and it tells PopulateDataRow which source to read.
                    uniqueNames.Add($"[BI] {paramName}");
                }
            }

            // Сортируем по алфавиту
            return uniqueNames.OrderBy(n => n).ToList();
        }

        /// <summary>
        /// Формирует список заголовков колонок
        /// </summary>
        private List<string> BuildColumnHeaders(List<FamilyInfo> families, List<string> parameterNames)
        {
            // The order of additions here is the column order, and PopulateDataRow writes values
            // in exactly this sequence.
            var headers = new List<string>();

            // Базовые колонки
            headers.Add("Имя семейства");
            headers.Add("Имя типа");
            headers.Add("Категория");

            // DocumentProperties колонки
            var allDocProps = new HashSet<string>();
            // Keys from all families are merged and sorted, so a property gets a column even if
            // only one family has it.
            foreach (var family in families)
            {
                foreach (var docProp in family.DocumentProperties.Keys)
                {
                    allDocProps.Add(docProp);
                }
            }
            foreach (var docPropName in allDocProps.OrderBy(p => p))
            {
                // PopulateDataRow strips this prefix with Substring(6), so changing the prefix
                // means changing that offset too.
                headers.Add($"[Doc] {docPropName}");
            }

            // Параметры
            headers.AddRange(parameterNames);

            // Информация о коннекторах (объединено: кол-во + до 4 коннекторов)
            int maxConnectors = families.Max(f => f.Connectors.Count);
            // Families is non-empty here because BuildSheet returned earlier otherwise, so Max
            // cannot throw. Connector columns appear only if some family has at least one
            // connector. Example: counts 2, 7 and 0 give a maximum of 7, so 4 blocks are shown.
            if (maxConnectors > 0)
            {
                int connectorsToShow = Math.Min(maxConnectors, MaxConnectors);
                
                // Колонка с количеством коннекторов
                headers.Add("Кол-во коннекторов");
                
                // 16 колонок на коннектор!
                for (int i = 0; i < connectorsToShow; i++)
                {
                    // Headers number connectors from 1.
                    int connNum = i + 1;
                    
                    // Основные параметры
                    headers.Add($"Коннектор {connNum}: Направление");
                    headers.Add($"Коннектор {connNum}: Классификация");
                    // PopulateDataRow counts blocks by their "Направление" header and passes col
                    // to ConnectorColumnWriter once per block, so the cells written there must
                    // match this list in number and order.
                    headers.Add($"Коннектор {connNum}: Flow Config");
                    headers.Add($"Коннектор {connNum}: Форма");
                    headers.Add($"Коннектор {connNum}: Диаметр");
                    headers.Add($"Коннектор {connNum}: Ширина");
                    headers.Add($"Коннектор {connNum}: Высота");
                    
                    // Дополнительные параметры
                    headers.Add($"Коннектор {connNum}: Primary");
                    headers.Add($"Коннектор {connNum}: Linked");
                    headers.Add($"Коннектор {connNum}: Domain");
                    headers.Add($"Коннектор {connNum}: Угол");
                    headers.Add($"Коннектор {connNum}: Origin");
                    headers.Add($"Коннектор {connNum}: Direction");
                    headers.Add($"Коннектор {connNum}: Описание");
                    
                    // Информация о подключениях
                    headers.Add($"Коннектор {connNum}: Подключен");
                    headers.Add($"Коннектор {connNum}: Кол-во связей");
                }
            }

            return headers;
        }

        /// <summary>
        /// Создает строку заголовка с форматированием
        /// </summary>
        private void CreateHeaderRow(IXLWorksheet sheet, List<string> columns)
        {
            // ClosedXML columns are 1-based, so header i goes in column i + 1 of row 1.
            for (int i = 0; i < columns.Count; i++)
            {
                var cell = sheet.Cell(1, i + 1);
                cell.Value = columns[i];
                ExcelStyleHelper.ApplyHeaderStyle(cell);
            }
        }

        /// <summary>
        /// Заполняет строку данными семейства
        /// </summary>
        private void PopulateDataRow(IXLWorksheet sheet, int row, FamilyInfo family, List<string> columns, List<string> parameterNames)
        {
            // col is advanced after every write, so each value lands under the header at the same
            // position as in BuildColumnHeaders.
            int col = 1;

            // Имя семейства
            sheet.Cell(row, col++).Value = family.FileNameWithoutExtension;

            // Имя типа
            sheet.Cell(row, col++).Value = family.DefaultTypeName ?? "Не определено";

            // Категория
            sheet.Cell(row, col++).Value = family.CategoryName ?? "Не определена";

            // DocumentProperties значения
            var docPropsInColumns = columns.Where(c => c.StartsWith("[Doc]")).ToList();
            // The document-property columns are recovered from the headers by prefix, so they come
            // in the same sorted order the headers used.
            foreach (var docPropColumn in docPropsInColumns)
            {
                // "[Doc] " is six characters, so "[Doc] Author" becomes "Author".
                string docPropName = docPropColumn.Substring(6); // убираем "[Doc] "
                
                // A family without the property still gets an empty cell, which keeps col in step
                // with the headers.
                if (family.DocumentProperties.TryGetValue(docPropName, out var value))
                {
                    sheet.Cell(row, col++).Value = value;
                }
                else
                {
                    sheet.Cell(row, col++).Value = ""; // Пустая ячейка
                }
            }

            // Значения параметров
            foreach (var paramName in parameterNames)
            {
                // Built-in names are recognized by prefix; "[BI] " is five characters, hence
                // Substring(5).
                if (paramName.StartsWith("[BI] "))
                {
                    // BuiltIn параметр
                    string builtInName = paramName.Substring(5); // убираем "[BI] "
                    if (family.BuiltInParameters.TryGetValue(builtInName, out var value))
                    {
                        sheet.Cell(row, col++).Value = value;
                    }
                    else
                    {
                        sheet.Cell(row, col++).Value = ""; // Пустая ячейка
                    }
                }
                else
                {
                    // Обычный параметр
                    var param = family.Parameters.FirstOrDefault(p => p.Name == paramName);
                    // param is the first exact-name match, so a family with two parameters of the
                    // same name shows only the first. A family without the parameter gets null,
                    // which becomes an empty cell.
                    string displayValue = GetParameterDisplayValue(param);
                    sheet.Cell(row, col++).Value = displayValue;
                }
            }

            // Информация о коннекторах
            if (columns.Any(c => c.StartsWith("Кол-во коннекторов")))
            {
                // The count column holds the family's real count, even when it is above the cap.
                sheet.Cell(row, col++).Value = family.Connectors.Count;
                
                // Заполняем данные для каждого коннектора
                int maxConnectors = columns.Count(c => c.Contains("Коннектор") && c.Contains("Направление"));
                
                // The block count read back from the headers equals connectorsToShow from
                // BuildColumnHeaders.
                for (int i = 0; i < maxConnectors; i++)
                {
                    // Families with fewer connectors than blocks pass null for the missing ones.
                    // col is passed by ref, so the writer's advance carries over to the next
                    // block.
                    var connector = i < family.Connectors.Count ? family.Connectors[i] : null;
                    ConnectorColumnWriter.WriteConnectorColumns(sheet, row, ref col, connector);
                }
            }
        }

        /// <summary>
        /// Получает отображаемое значение параметра
        /// </summary>
        private string GetParameterDisplayValue(FamilyParameterInfo? param)
        {
            // A missing parameter, one without a value, or one with a null value all give an empty
            // cell.
            if (param == null)
                return "";

            if (!param.HasValue || param.Value == null)
                return "";

            // Для числовых значений - конвертируем футы в мм для удобства
            if (param.Value is double doubleValue)
            {
                // В Revit все в футах, конвертируем в мм
                // 1 фут = 304.8 мм
                if (Math.Abs(doubleValue) < 100) // предполагаем размер в футах
                {
                    // A double with magnitude below 100 is taken as feet and rounded to whole
                    // millimetres: 0.5 gives 152.4, shown as "152 мм".
                    double mmValue = doubleValue * 304.8;
                    return $"{mmValue:F0} мм";
                }
                else
                {
                    // Values of 100 or more are not converted and are shown with two decimals, so
                    // 250 gives "250.00", with the decimal separator of the current culture.
                    return doubleValue.ToString("F2");
                }
            }

            // Остальное как есть
            return param.Value.ToString() ?? "";
        }
    }
}
