/*
 * Wraps one Revit family file path as a bindable list row. The constructor reads the file size and
 * the saved Revit format from disk. The owner later supplies the category through SetCategoryInfo
 * and the selected division through UpdateMismatchStatus. Status, size, version and tooltip texts
 * are computed on each read rather than stored, so setters and update methods raise
 * PropertyChanged for every dependent name. Version mismatch is judged against a static year on
 * MainViewModel, and category mismatch against the division last passed in.
 */
namespace FamiliesInfo.UI.ViewModels
{
    using System.ComponentModel;
    using System.IO;
    using Autodesk.Revit.DB;
    using FamiliesInfo.Core.Helpers;
    using FamiliesInfo.Core.Models;
    using FamiliesInfo.Core.Services;

    /// <summary>
    /// ViewModel для элемента семейства в UI.
    /// Отвечает за отображение статуса, иконок и tooltip.
    /// </summary>
    public class FamilyItemViewModel : INotifyPropertyChanged
    {
        private ValidationStatus _status;

        // ═══════════════════════════════════════════════════════════
        // СВОЙСТВА
        // ═══════════════════════════════════════════════════════════

        /// <summary>
        /// Полный путь к файлу .rfa.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string FileName => Path.GetFileName(FilePath);

        /// <summary>
        /// Размер файла в байтах.
        /// </summary>
        public long FileSizeBytes { get; }

        /// <summary>
        /// Версия Revit, в которой создано семейство.
        /// </summary>
        public string RevitVersion { get; private set; }

        /// <summary>
        /// Год версии Revit (например, 2024).
        /// </summary>
        public int? RevitVersionYear { get; private set; }

        /// <summary>
        /// Категория семейства Revit.
        /// </summary>
        public BuiltInCategory? Category { get; private set; }

        /// <summary>
        /// Локализованное имя категории Revit.
        /// </summary>
        public string CategoryName { get; private set; }

        /// <summary>
        /// Размер файла в человекочитаемом формате.
        /// </summary>
        public string FileSizeText
        {
            get
            {
                // Bytes are converted to binary megabytes; 1 MB or more is shown with two
                // decimals, otherwise as whole kilobytes. For example, 1,572,864 bytes gives 1.50
                // MB, while 512,000 bytes gives about 0.49 MB and so falls through to 500 KB.
                double mb = FileSizeBytes / (1024.0 * 1024.0);
                if (mb >= 1)
                    return $"{mb:F2} MB";
                // A file that was missing at construction keeps a size of zero and shows as 0 KB.
                return $"{FileSizeBytes / 1024.0:F0} KB";
            }
        }

        /// <summary>
        /// Выбран ли файл для проверки.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// New rows start selected.
        /// </summary>
        private bool _isSelected = true;

        /// <summary>
        /// Текущий статус проверки.
        /// </summary>
        public ValidationStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                // StatusText, StatusIcon and StatusDisplayText have no fields of their own and
                // derive from Status, so bound controls refresh them only if their names are
                // raised here too.
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(StatusIcon));
                OnPropertyChanged(nameof(StatusDisplayText));
            }
        }

        /// <summary>
        /// Иконка статуса для отображения в DataGrid.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                // Any value outside the six listed statuses falls back to the question-mark icon,
                // just as StatusText falls back to the unknown text.
                return Status switch
                {
                    ValidationStatus.Pending => "⏳",
                    ValidationStatus.InProgress => "🔄",
                    ValidationStatus.Valid => "✅",
                    ValidationStatus.ValidWithWarnings => "⚠\uFE0F",
                    ValidationStatus.Invalid => "❌",
                    ValidationStatus.Error => "💥",
                    _ => "❓"
                };
            }
        }

        /// <summary>
        /// Текст статуса на русском языке.
        /// </summary>
        public string StatusText
        {
            get
            {
                return Status switch
                {
                    ValidationStatus.Pending => "Ожидание",
                    ValidationStatus.InProgress => "Проверка...",
                    ValidationStatus.Valid => "Валидно",
                    ValidationStatus.ValidWithWarnings => "С предупреждениями",
                    ValidationStatus.Invalid => "Есть нарушения",
                    ValidationStatus.Error => "Ошибка",
                    _ => "Неизвестно"
                };
            }
        }

        /// <summary>
        /// Полный текст статуса для отображения.
        /// </summary>
        public string StatusDisplayText => $"{StatusIcon} {StatusText}";

        // ═══════════════════════════════════════════════════════════
        // ВЕРСИЯ REVIT - ВИЗУАЛИЗАЦИЯ
        // ═══════════════════════════════════════════════════════════

        /// <summary>
        /// Версия Revit семейства не соответствует версии Revit, в которой запущен плагин.
        /// </summary>
        public bool HasVersionMismatch
        {
            get
            {
                // A family whose format year could not be read is not flagged, so unreadable files
                // are not reported as version conflicts.
                if (!RevitVersionYear.HasValue)
                    return false;

                // The year is compared with a static year on MainViewModel that all rows share; a
                // family saved as 2022 while that year is 2024 counts as a mismatch.
                return RevitVersionYear.Value != MainViewModel.CurrentRevitVersionYear;
            }
        }

        /// <summary>
        /// Текст отображения версии с указанием ошибки
        /// </summary>
        public string VersionDisplayText
        {
            get
            {
                if (!RevitVersionYear.HasValue)
                    return "N/A";

                // In that example the column shows the warning sign followed by 2022, while a
                // matching year shows only the number.
                if (HasVersionMismatch)
                    return $"⚠ {RevitVersionYear}";

                return RevitVersionYear.Value.ToString();
            }
        }

        // ═══════════════════════════════════════════════════════════
        // КАТЕГОРИЯ - ВИЗУАЛИЗАЦИЯ
        // ═══════════════════════════════════════════════════════════

        /// <summary>
        /// Категория семейства не соответствует выбранному разделу.
        /// </summary>
        public bool HasCategoryMismatch { get; private set; }

        /// <summary>
        /// Ожидаемый раздел для категории семейства.
        /// </summary>
        public string ExpectedDivision { get; private set; }

        // ═══════════════════════════════════════════════════════════
        // ОБЩИЙ TOOLTIP
        // ═══════════════════════════════════════════════════════════

        /// <summary>
        /// Tooltip с информацией о несоответствиях.
        /// </summary>
        public string MismatchTooltip
        {
            get
            {
                // Only a category mismatch produces a tooltip, and version mismatches are not
                // described here; null leaves the bound control without a tooltip.
                if (!HasCategoryMismatch)
                    return null;

                // CategoryName falls back to the unknown text when no name was supplied, while
                // both division names come from the last UpdateMismatchStatus call.
                return $"⚠ Категория семейства: {CategoryName ?? "Неизвестно"}\n" +
                       $"Ожидаемый раздел: {ExpectedDivision}\n" +
                       $"Выбранный раздел: {CurrentDivision}";
            }
        }

        // ═══════════════════════════════════════════════════════════
        // ПРИВАТНЫЕ СВОЙСТВА
        // ═══════════════════════════════════════════════════════════

        private string CurrentDivision { get; set; }

        // ═══════════════════════════════════════════════════════════
        // МЕТОДЫ
        // ═══════════════════════════════════════════════════════════

        public FamilyItemViewModel(string filePath)
        {
            FilePath = filePath;

            // When the path does not exist, the size stays 0 and the version properties stay null,
            // which the display properties render as 0 KB and N/A.
            if (File.Exists(filePath))
            {
                FileSizeBytes = new FileInfo(filePath).Length;
                ExtractVersionInfo(filePath);
            }
        }

        private void ExtractVersionInfo(string filePath)
        {
            // Any failure leaves RevitVersion and RevitVersionYear null, so the row still loads
            // and shows N/A.
            try
            {
                // The Format string from the file's basic information is kept as RevitVersion, and
                // the year parsed from it drives the version checks.
                var basicInfo = BasicFileInfo.Extract(filePath);
                if (basicInfo != null)
                {
                    RevitVersion = basicInfo.Format;
                    RevitVersionYear = RevitVersionHelper.ParseVersionYear(basicInfo.Format);
                }
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Only the category is stored here; HasCategoryMismatch and ExpectedDivision are
        /// recomputed only by UpdateMismatchStatus, so it has to run after this for the flag to
        /// reflect the new category.
        /// </summary>
        public void SetCategoryInfo(BuiltInCategory? category, string categoryName)
        {
            Category = category;
            CategoryName = categoryName;
            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(CategoryName));
        }

        /// <summary>
        /// Обновляет статусы несоответствия на основе выбранного раздела.
        /// </summary>
        public void UpdateMismatchStatus(MepDivision currentDivision)
        {
            // The display name is kept so that MismatchTooltip can show the selected division
            // later.
            CurrentDivision = CategoryMatcher.GetDivisionDisplayName(currentDivision);

            bool hasCategoryMatch = CategoryMatcher.IsMatchingDivision(Category, currentDivision);
            var expectedDiv = CategoryMatcher.GetExpectedDivision(Category);

            // A mismatch needs all three conditions: the category does not match the division, the
            // category has a known expected division, and a division other than None is selected.
            // With None selected, or for a category without an expected division, the flag is
            // false.
            HasCategoryMismatch = !hasCategoryMatch && expectedDiv.HasValue && currentDivision != MepDivision.None;
            ExpectedDivision = expectedDiv.HasValue 
                ? CategoryMatcher.GetDivisionDisplayName(expectedDiv.Value) 
                : null;

            // MismatchTooltip is computed, so its name is raised alongside the two stored values.
            OnPropertyChanged(nameof(HasCategoryMismatch));
            OnPropertyChanged(nameof(ExpectedDivision));
            OnPropertyChanged(nameof(MismatchTooltip));
        }

        // ═══════════════════════════════════════════════════════════
        // INotifyPropertyChanged
        // ═══════════════════════════════════════════════════════════

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional call does nothing while no view has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
