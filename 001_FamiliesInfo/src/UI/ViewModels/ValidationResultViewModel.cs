/*
 * Wraps one ValidationResult for display. Most properties read straight through to the wrapped
 * result, while Violations and Warnings are copied into observable collections once, in the
 * constructor. StatusText turns the status into Russian text that includes the relevant count.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// ViewModel для одного результата валидации
    /// </summary>
    public class ValidationResultViewModel : INotifyPropertyChanged
    {
        private readonly ValidationResult _result;

        public ValidationResult Result => _result;
        public FamilyInfo Family => _result.Family;
        public ValidationStatus Status => _result.Status;
        public bool IsValid => _result.IsValid;
        public int ViolationCount => _result.ViolationCount;
        public int WarningCount => _result.WarningCount;
        public ObservableCollection<RuleViolation> Violations { get; }
        public ObservableCollection<RuleViolation> Warnings { get; }

        /// <summary>
        /// Текстовый статус для отображения
        /// </summary>
        public string StatusText
        {
            get
            {
                // For example, a ValidWithWarnings result with 2 warnings reads "С
                // предупреждениями (2)"; an enum value without an arm shows "Неизвестно".
                return Status switch
                {
                    ValidationStatus.Valid => "Валидно",
                    ValidationStatus.ValidWithWarnings => $"С предупреждениями ({WarningCount})",
                    ValidationStatus.Invalid => $"Нарушений: {ViolationCount}",
                    ValidationStatus.Error => "Ошибка",
                    _ => "Неизвестно"
                };
            }
        }

        public ValidationResultViewModel(ValidationResult result)
        {
            _result = result;
            // The collections are built from copies taken here, so items added to the result
            // afterwards do not appear in them.
            Violations = new ObservableCollection<RuleViolation>(result.Violations);
            Warnings = new ObservableCollection<RuleViolation>(result.Warnings);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
