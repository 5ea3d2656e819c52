/*
 * Keeps the validation rule set as indented camelCase JSON in a FamiliesInfo folder under the
 * user's application data directory, and supplies a built-in default set. LoadRules deserializes
 * that file; when the file is absent it writes the defaults there and returns them, and when it
 * cannot be read or parsed it returns defaults without writing. SaveRules stamps LastModified in
 * UTC before serializing, and ResetToDefaults overwrites the file with a fresh default set.
 * Defaults are split into parameter, connector, geometry and file-limit lists whose ids start with
 * P, C, G and F.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис управления правилами валидации
    /// </summary>
    public class ValidationRulesService : IValidationRulesService
    {
        /// <summary>
        /// Fixed at construction; every load and save on this instance uses this one path.
        /// </summary>
        private readonly string _configPath;
        /// <summary>
        /// The camelCase policy also applies when reading, and matching is case-sensitive by
        /// default, so a key such as "ParameterRules" in the file is ignored. Null properties are
        /// left out on write.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        public ValidationRulesService()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var configDir = Path.Combine(appDataPath, "FamiliesInfo");
            // Creates the folder when missing and does nothing when it already exists, so the
            // constructor can run on every start.
            Directory.CreateDirectory(configDir);

            _configPath = Path.Combine(configDir, "validation-rules.json");

            _jsonOptions = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
        }

        /// <summary>
        /// Загружает правила валидации из файла конфигурации
        /// </summary>
        /// <returns>конфигурация правил валидации</returns>
        public ValidationRulesConfig LoadRules()
        {
            // Only a missing file leads to writing defaults; read or parse failures reach the
            // catch and return defaults while leaving the existing file untouched.
            try
            {
                if (File.Exists(_configPath))
                {
                    var json = File.ReadAllText(_configPath);
                    var loaded = JsonSerializer.Deserialize<ValidationRulesConfig>(json, _jsonOptions);
                    // A file holding the JSON literal null deserializes to null; defaults are
                    // returned then, and the file is not rewritten.
                    return loaded ?? GetDefaultRules();
                }
            }
            catch
            {
                // Файл не читается — правила по умолчанию, файл пользователя не перезаписываем
                return GetDefaultRules();
            }

            // Reached only when the file does not exist; saving here creates it, so later loads
            // read it. A save failure surfaces from LoadRules as InvalidOperationException.
            var defaultRules = GetDefaultRules();
            SaveRules(defaultRules);
            return defaultRules;
        }

        /// <summary>
        /// Сохраняет правила валидации в файл конфигурации
        /// </summary>
        /// <param name="config">конфигурация для сохранения</param>
        public void SaveRules(ValidationRulesConfig config)
        {
            try
            {
                // This changes the caller's object before writing, so LastModified is updated even
                // when the write then fails.
                config.LastModified = DateTime.UtcNow;
                var json = JsonSerializer.Serialize(config, _jsonOptions);
                File.WriteAllText(_configPath, json);
            }
            catch (Exception ex)
            {
                // Any serialization or IO failure is rethrown as InvalidOperationException, with
                // the original exception kept as the inner exception.
                throw new InvalidOperationException($"Failed to save validation rules: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Сбрасывает правила на значения по умолчанию
        /// </summary>
        public void ResetToDefaults()
        {
            // Replaces the whole file and discards any edited rules; nothing is returned, so
            // callers that need the rules call LoadRules afterwards.
            var defaults = GetDefaultRules();
            SaveRules(defaults);
        }

        /// <summary>
        /// Получает правила по умолчанию
        /// </summary>
        /// <returns>конфигурация правил по умолчанию</returns>
        public ValidationRulesConfig GetDefaultRules()
        {
            // Each call builds new lists, so a caller can change the returned config without
            // affecting later defaults.
            return new ValidationRulesConfig
            {
                Version = "1.0",
                LastModified = DateTime.UtcNow,
                ParameterRules = GetDefaultParameterRules(),
                ConnectorRules = GetDefaultConnectorRules(),
                GeometryRules = GetDefaultGeometryRules(),
                FileLimitRules = GetDefaultFileLimitRules()
            };
        }

        private List<ValidationRule> GetDefaultParameterRules()
        {
            return new List<ValidationRule>
            {
                new ValidationRule
                {
                    // ValidationService.IsRuleActive compares these ids exactly with each
                    // violation's RuleId, so renaming an id detaches its IsActive flag from the
                    // matching violations.
                    Id = "P01",
                    Name = "GP_Производитель",
                    Category = "All",
                    RuleType = "Parameter",
                    IsRequired = true,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "P02",
                    Name = "GP_Наименование",
                    Category = "All",
                    RuleType = "Parameter",
                    IsRequired = true,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "P03",
                    Name = "GP_Обозначение",
                    Category = "All",
                    RuleType = "Parameter",
                    IsRequired = true,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "P04",
                    Name = "GP_Единица измерения",
                    Category = "All",
                    RuleType = "Parameter",
                    IsRequired = true,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "P05",
                    Name = "GP_Масса",
                    Category = "MechanicalEquipment",
                    RuleType = "Parameter",
                    IsRequired = false,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "P06",
                    Name = "ADSK_Размер",
                    Category = "PipeAccessory",
                    RuleType = "Parameter",
                    IsRequired = true,
                    IsActive = true
                }
            };
        }

        /// <summary>
        /// Only C01 and C02 carry MinCount and MaxCount limits; C03 has no Parameters and is
        /// optional.
        /// </summary>
        private List<ValidationRule> GetDefaultConnectorRules()
        {
            return new List<ValidationRule>
            {
                new ValidationRule
                {
                    // Parameters values are boxed ints here, but after a round trip through the
                    // JSON file System.Text.Json returns them as JsonElement, so code reading
                    // MinCount sees a different runtime type for loaded rules than for fresh
                    // defaults.
                    Id = "C01",
                    Name = "Мин. коннекторы для Pipe Fittings",
                    Category = "PipeFitting",
                    RuleType = "Connector",
                    IsRequired = true,
                    IsActive = true,
                    Parameters = new Dictionary<string, object>
                    {
                        { "MinCount", 1 },
                        { "MaxCount", 6 }
                    }
                },
                new ValidationRule
                {
                    Id = "C02",
                    Name = "Мин. коннекторы для Duct Fittings",
                    Category = "DuctFitting",
                    RuleType = "Connector",
                    IsRequired = true,
                    IsActive = true,
                    Parameters = new Dictionary<string, object>
                    {
                        { "MinCount", 1 },
                        { "MaxCount", 8 }
                    }
                },
                new ValidationRule
                {
                    Id = "C03",
                    Name = "Классификация системы",
                    Category = "All",
                    RuleType = "Connector",
                    IsRequired = false,
                    IsActive = true
                }
            };
        }

        /// <summary>
        /// Neither geometry rule carries Parameters; G01 is required and G02 is optional.
        /// </summary>
        private List<ValidationRule> GetDefaultGeometryRules()
        {
            return new List<ValidationRule>
            {
                new ValidationRule
                {
                    Id = "G01",
                    Name = "Без импортированной геометрии",
                    Category = "All",
                    RuleType = "Geometry",
                    IsRequired = true,
                    IsActive = true
                },
                new ValidationRule
                {
                    Id = "G02",
                    Name = "Наличие превью",
                    Category = "All",
                    RuleType = "Geometry",
                    IsRequired = false,
                    IsActive = true
                }
            };
        }

        /// <summary>
        /// Each file-limit rule has a warning threshold below its error threshold.
        /// </summary>
        private List<ValidationRule> GetDefaultFileLimitRules()
        {
            return new List<ValidationRule>
            {
                new ValidationRule
                {
                    // Thresholds here are doubles, in megabytes per the name, while F02 uses int
                    // counts, so readers cannot assume one numeric type across the file-limit
                    // rules.
                    Id = "F01",
                    Name = "Размер файла (MB)",
                    Category = "All",
                    RuleType = "FileLimit",
                    IsRequired = true,
                    IsActive = true,
                    Parameters = new Dictionary<string, object>
                    {
                        { "WarningValue", 5.0 },
                        { "ErrorValue", 10.0 }
                    }
                },
                new ValidationRule
                {
                    Id = "F02",
                    Name = "Количество типов",
                    Category = "All",
                    RuleType = "FileLimit",
                    IsRequired = true,
                    IsActive = true,
                    Parameters = new Dictionary<string, object>
                    {
                        { "WarningValue", 20 },
                        { "ErrorValue", 50 }
                    }
                }
            };
        }
    }
}
