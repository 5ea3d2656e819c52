using System.Collections.Generic;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Конфигурация правил именования файлов семейств (NamingConfig.json)
    /// </summary>
    public class NamingConfig
    {
        /// <summary>Разрешенные категории семейств (с разрешенными типами)</summary>
        public List<AllowedCategory> Categories { get; set; } = new();

        /// <summary>Разрешенные производители</summary>
        public List<string> AllowedManufacturers { get; set; } = new();

        /// <summary>Запрещенные символы в имени файла</summary>
        public List<string> ForbiddenCharacters { get; set; } = new()
        {
            "*", "?", "\"", "<", ">", "|", "(", ")"
        };

        /// <summary>Паттерн имени файла (regex)</summary>
        public string FileNamePattern { get; set; } = @"^[А-Яа-яЁёA-Za-z0-9_\-\s]+\.rfa$";

        /// <summary>Минимальная длина имени файла</summary>
        public int MinNameLength { get; set; } = 5;

        /// <summary>Максимальная длина имени файла</summary>
        public int MaxNameLength { get; set; } = 200;
    }

    /// <summary>
    /// Разрешенная категория для создания семейств
    /// </summary>
    public class AllowedCategory
    {
        /// <summary>Название категории (например, "Воздуховоды")</summary>
        public string CategoryName { get; set; } = string.Empty;

        /// <summary>Разрешенные типы для этой категории (например, ["Округлое", "Прямоугольное"])</summary>
        public List<string> AllowedTypes { get; set; } = new();
    }
}
