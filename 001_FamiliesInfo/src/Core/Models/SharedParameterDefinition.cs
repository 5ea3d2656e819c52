using System;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Определение Shared Parameter (общего параметра) из .txt файла
    /// </summary>
    public class SharedParameterDefinition
    {
        /// <summary>Уникальный GUID параметра</summary>
        public Guid Guid { get; set; }

        /// <summary>Имя параметра (отображаемое дисциплинам)</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Тип данных (TEXT / NUMBER)</summary>
        public string DataType { get; set; } = string.Empty;

        /// <summary>Категории данных (опционально)</summary>
        public string DataCategory { get; set; }

        /// <summary>ID группы параметров в Revit</summary>
        public int GroupId { get; set; }

        /// <summary>Имя группы параметров (например, "Revit.PropertyGroups.Data1")</summary>
        public string GroupName { get; set; }

        /// <summary>Видимость параметра в Revit UI</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Можно ли редактировать параметр пользователю</summary>
        public bool UserModifiable { get; set; } = true;

        /// <summary>Описание параметра (опционально)</summary>
        public string Description { get; set; }

        /// <summary>Скрывать ли параметр, если нет значения</summary>
        public bool HideWhenNoValue { get; set; }
    }

    /// <summary>
    /// Группа Shared Parameters в Revit
    /// </summary>
    public class SharedParameterGroup
    {
        /// <summary>ID группы</summary>
        public int Id { get; set; }

        /// <summary>Имя группы</summary>
        public string Name { get; set; } = string.Empty;
    }
}
