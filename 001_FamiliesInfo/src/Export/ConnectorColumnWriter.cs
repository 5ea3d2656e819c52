/*
 * Writes one connector's data as a fixed block of 16 adjacent cells in a worksheet row, turning
 * its fields into display text: lengths go from feet to whole millimetres, booleans to "Да"/"Нет",
 * and flow direction to a Russian label. The column index is passed by reference and moved past
 * the block, so a caller can write several connector blocks or other cells in one row one after
 * another. A missing connector still moves the index by the full block width.
 */
using System;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Utility class for writing connector columns in Excel reports.
    /// </summary>
    internal static class ConnectorColumnWriter
    {
        /// <summary>
        /// Both the null branch and callers that skip a block depend on this value matching the
        /// number of cells WriteConnectorColumns writes, so adding or removing a column means
        /// changing it too.
        /// </summary>
        public const int ColumnsPerConnector = 16; // Flow, SystemType, FlowConfig, Shape, Diameter, Width, Height, Primary, LinkedId, Domain, Angle, Origin, Direction, Description, Connected, Refs

        /// <summary>
        /// Writes 16 connector columns (Flow through Refs) to the worksheet.
        /// </summary>
        public static void WriteConnectorColumns(IXLWorksheet sheet, int row, ref int col, ConnectorInfo? connector)
        {
            if (connector == null)
            {
                // Skipping the full width leaves the 16 cells blank and keeps any cells written
                // after this block in the same columns as in rows that do have a connector.
                col += ColumnsPerConnector;
                return;
            }

            // 1. FlowDirection
            sheet.Cell(row, col++).Value = LocalizeFlowDirection(connector.FlowDirection);

            // 2. System
            sheet.Cell(row, col++).Value = connector.SystemClassification ?? string.Empty;

            // 3. FlowConfiguration
            sheet.Cell(row, col++).Value = connector.FlowConfiguration ?? string.Empty;

            // 4. Shape
            sheet.Cell(row, col++).Value = connector.Shape ?? string.Empty;

            // 5. Diameter (в мм)
            if (connector.Radius.HasValue)
            {
                // The radius is doubled to a diameter and multiplied by 304.8 mm per foot. For
                // example, a radius of 0.25 ft gives 0.5 ft, which is 152.4 mm and is written as
                // "152 мм" after F0 rounding.
                var diameterInMm = connector.Radius.Value * 2.0 * 304.8;
                sheet.Cell(row, col++).Value = $"{diameterInMm:F0} мм";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 6. Width (в мм)
            if (connector.Width.HasValue)
            {
                // Width and height are not doubled, so 0.5 ft becomes 152.4 mm and is shown as
                // "152 мм".
                var widthInMm = connector.Width.Value * 304.8;
                sheet.Cell(row, col++).Value = $"{widthInMm:F0} мм";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 7. Height (в мм)
            if (connector.Height.HasValue)
            {
                var heightInMm = connector.Height.Value * 304.8;
                sheet.Cell(row, col++).Value = $"{heightInMm:F0} мм";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 8. IsPrimary
            sheet.Cell(row, col++).Value = connector.IsPrimary ? "Да" : "Нет";

            // 9. LinkedConnectorId
            if (connector.LinkedConnectorId.HasValue)
            {
                sheet.Cell(row, col++).Value = connector.LinkedConnectorId.Value.ToString();
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 10. Domain
            sheet.Cell(row, col++).Value = connector.Domain ?? string.Empty;

            // 11. Angle
            if (connector.Angle.HasValue)
            {
                sheet.Cell(row, col++).Value = $"{connector.Angle.Value:F1}°";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 12. Origin
            if (connector.OriginX.HasValue)
            {
                // Only OriginX is tested here. The three coordinates are written together into one
                // text cell with two decimals each, as "(x, y, z)". Direction below follows the
                // same pattern.
                sheet.Cell(row, col++).Value = $"({connector.OriginX.Value:F2}, {connector.OriginY!.Value:F2}, {connector.OriginZ!.Value:F2})";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 13. Direction
            if (connector.DirectionX.HasValue)
            {
                sheet.Cell(row, col++).Value = $"({connector.DirectionX.Value:F2}, {connector.DirectionY!.Value:F2}, {connector.DirectionZ!.Value:F2})";
            }
            else
            {
                sheet.Cell(row, col++).Value = string.Empty;
            }

            // 14. Description
            sheet.Cell(row, col++).Value = connector.Description ?? string.Empty;

            // 15. IsConnected
            sheet.Cell(row, col++).Value = connector.IsConnected ? "Да" : "Нет";

            // 16. References
            sheet.Cell(row, col++).Value = connector.AllRefsCount;
        }

        /// <summary>
        /// Localizes FlowDirection constant to Russian.
        /// </summary>
        private static string LocalizeFlowDirection(string flowDirection)
        {
            // Null, empty or whitespace-only input gives an empty cell.
            if (string.IsNullOrWhiteSpace(flowDirection))
                return string.Empty;

            // Matching ignores case through ToLowerInvariant, so "OUT" gives "Вытяжка". Any value
            // not listed is returned unchanged rather than blanked.
            return flowDirection.ToLowerInvariant() switch
            {
                "in" => "Приток",
                "out" => "Вытяжка",
                "bidirectional" => "Двунаправленный",
                _ => flowDirection
            };
        }
    }
}
