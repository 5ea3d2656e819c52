/*
 * Formats ClosedXML cells, rows, ranges and columns for the export sheet builders, taking every
 * color from ColorScheme so that headers, status cells, borders and stripes look the same on every
 * sheet. Each method only changes the formatting of what it is given and returns nothing. Calls
 * can therefore be layered: a later call overwrites whatever properties it sets on the same cell
 * and leaves the rest as they were.
 */
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Вспомогательный класс для применения стилей к Excel ячейкам
    /// </summary>
    public static class ExcelStyleHelper
    {
        /// <summary>
        /// Применяет стиль заголовка таблицы
        /// </summary>
        public static void ApplyHeaderStyle(IXLCell cell)
        {
            // Table header: bold white text on the Primary fill, centered both ways, 11 pt.
            cell.Style.Font.Bold = true;
            cell.Style.Font.FontColor = ColorScheme.White;
            cell.Style.Fill.BackgroundColor = ColorScheme.Primary;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            cell.Style.Font.FontSize = 11;
            cell.Style.Font.FontName = "Segoe UI"; // Современный шрифт
        }

        /// <summary>
        /// Применяет стиль заголовка секции
        /// </summary>
        public static void ApplySectionHeaderStyle(IXLCell cell)
        {
            // Differs from the table header: 12 pt, darker fill and left-aligned. No font name is
            // set, so the cell keeps whatever font it already has.
            cell.Style.Font.Bold = true;
            cell.Style.Font.FontSize = 12;
            cell.Style.Font.FontColor = ColorScheme.White;
            cell.Style.Fill.BackgroundColor = ColorScheme.PrimaryDark;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
        }

        /// <summary>
        /// Применяет стиль подзаголовка
        /// </summary>
        public static void ApplySubHeaderStyle(IXLCell cell)
        {
            // Sets only weight and colors, so size, font and alignment from earlier styling stay
            // in place.
            cell.Style.Font.Bold = true;
            cell.Style.Font.FontColor = ColorScheme.TextPrimary;
            cell.Style.Fill.BackgroundColor = ColorScheme.PrimaryLight;
        }

        /// <summary>
        /// Применяет стиль обычной ячейки
        /// </summary>
        public static void ApplyCellStyle(IXLCell cell)
        {
            // No fill or horizontal alignment is set, so any fill already on the cell remains and
            // text keeps Excel's default alignment.
            cell.Style.Font.FontSize = 10;
            cell.Style.Font.FontName = "Segoe UI";
            cell.Style.Font.FontColor = ColorScheme.TextPrimary;
            cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        }

        /// <summary>
        /// Применяет стиль для числовой ячейки
        /// </summary>
        public static void ApplyNumericCellStyle(IXLCell cell)
        {
            // Monospaced digits aligned right line up by place value down a column. No color is
            // set here.
            cell.Style.Font.FontSize = 10;
            cell.Style.Font.FontName = "Consolas"; // Моноширинный для чисел
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
        }

        /// <summary>
        /// Применяет стиль успеха (зеленый)
        /// </summary>
        public static void ApplySuccessStyle(IXLCell cell)
        {
            // Success, warning and error share one pattern: bold text in the strong color over the
            // light variant of the same color.
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = ColorScheme.SuccessLight;
            cell.Style.Font.FontColor = ColorScheme.Success;
        }

        /// <summary>
        /// Применяет стиль предупреждения (желтый)
        /// </summary>
        public static void ApplyWarningStyle(IXLCell cell)
        {
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = ColorScheme.WarningLight;
            cell.Style.Font.FontColor = ColorScheme.Warning;
        }

        /// <summary>
        /// Применяет стиль ошибки (красный)
        /// </summary>
        public static void ApplyErrorStyle(IXLCell cell)
        {
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = ColorScheme.ErrorLight;
            cell.Style.Font.FontColor = ColorScheme.Error;
        }

        /// <summary>
        /// Применяет чередующиеся цвета строк (zebra striping)
        /// </summary>
        public static void ApplyAlternatingRows(IXLWorksheet sheet, int startRow, int endRow)
        {
            // The range is inclusive at both ends, and the loop does nothing when endRow <
            // startRow (for example start 2, end 1 for a table with no data). Only even sheet rows
            // are filled: rows 2..5 shade rows 2 and 4.
            for (int row = startRow; row <= endRow; row++)
            {
                if (row % 2 == 0) // Чётные строки
                {
                    // The fill is set on the whole sheet row, so the stripe runs past the table's
                    // last column.
                    sheet.Row(row).Style.Fill.BackgroundColor = ColorScheme.Background;
                }
            }
        }

        /// <summary>
        /// Применяет границы таблицы
        /// </summary>
        public static void ApplyTableBorders(IXLRange range)
        {
            // Thin lines go both around the range and between its cells, all in the Border color.
            range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            range.Style.Border.OutsideBorderColor = ColorScheme.Border;
            range.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
            range.Style.Border.InsideBorderColor = ColorScheme.Border;
        }

        /// <summary>
        /// Применяет границу заголовка (толстая снизу)
        /// </summary>
        public static void ApplyHeaderBorder(IXLRange headerRange)
        {
            // Only the bottom edge gets the medium line. All other borders stay as they were.
            headerRange.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
            headerRange.Style.Border.BottomBorderColor = ColorScheme.PrimaryDark;
        }

        /// <summary>
        /// Автоматически подгоняет ширину колонок с ограничениями
        /// </summary>
        public static void AutoFitColumns(IXLWorksheet sheet, double minWidth = 8, double maxWidth = 60)
        {
            // Only used columns are touched. Each is first sized to its content and then clamped
            // to [minWidth, maxWidth]: a column measured at 95 becomes 60 with the defaults, and
            // one measured at 3 becomes 8.
            foreach (var column in sheet.ColumnsUsed())
            {
                column.AdjustToContents();
                if (column.Width < minWidth) column.Width = minWidth;
                if (column.Width > maxWidth) column.Width = maxWidth;
            }
        }
    }
}
