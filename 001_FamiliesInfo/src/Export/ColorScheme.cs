using ClosedXML.Excel;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Centralized color scheme for Excel reports.
    /// All colors are defined as ClosedXML XLColor for direct use in Excel formatting.
    /// </summary>
    public static class ColorScheme
    {
        // === Primary Brand Colors ===
        
        /// <summary>Primary brand color (blue #0078D4)</summary>
        public static readonly XLColor Primary = XLColor.FromHtml("#0078D4");
        
        /// <summary>Dark variant of primary (#005A9E)</summary>
        public static readonly XLColor PrimaryDark = XLColor.FromHtml("#005A9E");
        
        /// <summary>Light variant of primary (#E6F2FB)</summary>
        public static readonly XLColor PrimaryLight = XLColor.FromHtml("#E6F2FB");

        // === Neutral Colors ===
        
        /// <summary>Application background (#FAFAFA)</summary>
        public static readonly XLColor Background = XLColor.FromHtml("#FAFAFA");
        
        /// <summary>Surface color for cards, fields (#FFFFFF)</summary>
        public static readonly XLColor Surface = XLColor.FromHtml("#FFFFFF");
        
        /// <summary>Primary text color (#1F2937)</summary>
        public static readonly XLColor TextPrimary = XLColor.FromHtml("#1F2937");
        
        /// <summary>Secondary text color (#6B7280)</summary>
        public static readonly XLColor TextSecondary = XLColor.FromHtml("#6B7280");

        // === Status Colors with semantic variants ===
        
        /// <summary>Success status color (valid, passed) - Green</summary>
        public static readonly XLColor Success = XLColor.FromHtml("#10B981");
        
        /// <summary>Light success background (pale green)</summary>
        public static readonly XLColor SuccessLight = XLColor.FromHtml("#D1FAE5");
        
        /// <summary>Warning status color (warnings, soft failures) - Orange</summary>
        public static readonly XLColor Warning = XLColor.FromHtml("#F59E0B");
        
        /// <summary>Light warning background (pale orange)</summary>
        public static readonly XLColor WarningLight = XLColor.FromHtml("#FEF3C7");
        
        /// <summary>Error status color (errors, hard failures) - Red</summary>
        public static readonly XLColor Error = XLColor.FromHtml("#EF4444");
        
        /// <summary>Light error background (pale red)</summary>
        public static readonly XLColor ErrorLight = XLColor.FromHtml("#FEE2E2");

        // === Borders and Dividers ===
        
        /// <summary>Border / divider color (#E5E7EB)</summary>
        public static readonly XLColor Border = XLColor.FromHtml("#E5E7EB");
        
        /// <summary>White - useful for white backgrounds and sheets</summary>
        public static readonly XLColor White = XLColor.White;

        /// <summary>
        /// Alias for TextPrimary.
        /// Primary text color in the report.
        /// </summary>
        public static XLColor Text => TextPrimary;
    }
}
