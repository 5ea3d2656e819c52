/*
 * Holds one configurable validation rule as a bindable object. Every property setter goes through
 * SetProperty, which raises PropertyChanged only when the stored value actually changes.
 * Rule-specific settings sit in a loosely typed dictionary. GetParameter converts stored values,
 * including JsonElement entries read by System.Text.Json, into the requested type and falls back
 * to a default when the key is missing or the conversion fails. ValidationRulesConfig groups rules
 * into four lists by kind, along with a version and a modification stamp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Правило валидации семейства Revit
    /// </summary>
    public class ValidationRule : INotifyPropertyChanged
    {
        private string _id = string.Empty;
        private string _name = string.Empty;
        private string _category = "All";
        private string _ruleType = "Parameter";
        private bool _isRequired;
        private bool _isActive = true;
        /// <summary>
        /// Created empty so GetParameter and SetParameter work on a freshly constructed rule.
        /// Assigning Parameters replaces the whole store rather than merging into it.
        /// </summary>
        private Dictionary<string, object> _parameters = new();

        /// <summary>
        /// Id - идентификатор правила
        /// </summary>
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// Name - читаемое название для отображения в UI
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Category - категория правила / группа для UI
        /// </summary>
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public string RuleType
        {
            get => _ruleType;
            set => SetProperty(ref _ruleType, value);
        }

        public bool IsRequired
        {
            get => _isRequired;
            set => SetProperty(ref _isRequired, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public Dictionary<string, object> Parameters
        {
            get => _parameters;
            set => SetProperty(ref _parameters, value);
        }

        /// <summary>Получить параметр с типизацией</summary>
        public T GetParameter<T>(string key, T defaultValue = default)
        {
            if (_parameters.TryGetValue(key, out var value))
            {
                try
                {
                    // System.Text.Json читает значения object из файла правил как JsonElement
                    if (value is System.Text.Json.JsonElement element)
                        value = element.ValueKind == System.Text.Json.JsonValueKind.Number ? element.GetDouble() : element.ToString();

                    // After unwrapping, a JSON number is a double and anything else is its text.
                    // GetParameter<int> on JSON 3 therefore reaches the double-to-int cast below,
                    // which truncates toward zero, so 2.9 gives 2.
                    if (value is T typedValue)
                        return typedValue;
                    
                    // Обработка long -> int для JSON десериализации
                    if (typeof(T) == typeof(int) && value is long longVal)
                        return (T)(object)(int)longVal;
                    
                    // Обработка long -> double для JSON десериализации
                    if (typeof(T) == typeof(double) && value is long longVal2)
                        return (T)(object)(double)longVal2;
                    
                    // Обработка double -> int
                    if (typeof(T) == typeof(int) && value is double doubleVal)
                        return (T)(object)(int)doubleVal;
                    
                    // Remaining cases, such as the text "5" requested as int, go through
                    // Convert.ChangeType. A failure there or in any cast above is caught and
                    // returns defaultValue.
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                    return defaultValue;
                }
            }
            return defaultValue;
        }

        /// <summary>Установить параметр</summary>
        public void SetParameter<T>(string key, T value)
        {
            // The indexer adds a new key or overwrites an existing one without a duplicate-key
            // error. It raises Parameters every time because it bypasses SetProperty's equality
            // check.
            _parameters[key] = value;
            OnPropertyChanged(nameof(Parameters));
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Default equality compares a dictionary by reference, so assigning the same
            // Parameters instance raises no event even if its contents changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Полная конфигурация правил валидации
    /// </summary>
    public class ValidationRulesConfig
    {
        public string Version { get; set; } = "1.0";
        /// <summary>
        /// Defaults to UTC time at construction, while RegulationConfig.Date uses local time.
        /// </summary>
        public DateTime LastModified { get; set; } = DateTime.UtcNow;
        public List<ValidationRule> ParameterRules { get; set; } = new();
        public List<ValidationRule> ConnectorRules { get; set; } = new();
        public List<ValidationRule> GeometryRules { get; set; } = new();
        public List<ValidationRule> FileLimitRules { get; set; } = new();
    }
}
