using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Информация о семействе Revit (.rfa)
    /// </summary>
    public class FamilyInfo
    {
        // === Идентификация ===

        /// <summary>Полный путь к .rfa</summary>
        public string FilePath { get; }

        /// <summary>Имя файла (без пути)</summary>
        public string FileName => Path.GetFileName(FilePath);

        /// <summary>Имя файла без расширения (= имя семейства)</summary>
        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FilePath);

        /// <summary>Размер файла в байтах</summary>
        public long FileSizeBytes { get; }

        /// <summary>Размер файла в МБ (для удобства)</summary>
        public double FileSizeMB => FileSizeBytes / (1024.0 * 1024.0);

        // === Категория ===

        /// <summary>Категория (OST_ductCurves, OST_pipeCurves и т.д.)</summary>
        public BuiltInCategory? Category { get; set; }

        /// <summary>Название категории (читаемое: "Воздуховоды", "Трубы")</summary>
        public string CategoryName { get; set; }

        // === Версия Revit ===

        /// <summary>Версия Revit в которой создан файл</summary>
        public string RevitVersion { get; set; }

        // === Свойства семейства ===

        /// <summary>Есть превью? (thumbnail в .rfa)</summary>
        public bool HasThumbnail { get; set; }

        /// <summary>Face-based семейство?</summary>
        public bool IsFaceBased { get; set; }

        /// <summary>Есть Imported Geometry (CAD импорты)? ⚠️ Критично для производительности</summary>
        public bool HasImportedGeometry { get; set; }

        /// <summary>Количество типоразмеров</summary>
        public int TypeCount { get; set; }

        /// <summary>Имя типоразмера по умолчанию (если есть)</summary>
        public string DefaultTypeName { get; set; }

        // === Параметры ===

        /// <summary>Параметры семейства</summary>
        public List<FamilyParameterInfo> Parameters { get; } = new();

        // === Коннекторы ===

        /// <summary>Коннекторы (для MEP семейств: воздуховоды, трубы, клапаны)</summary>
        public List<ConnectorInfo> Connectors { get; } = new();

        // === Вложенные семейства ===

        /// <summary>Nested семейства (вложенные семейства)</summary>
        public List<NestedFamilyInfo> NestedFamilies { get; } = new();

        // === Дополнительные данные ===

        /// <summary>Встроенные параметры семейства (Category, IsSymbolic, etc.)</summary>
        public Dictionary<string, string> BuiltInParameters { get; } = new();

        /// <summary>Свойства документа (Author, Title, Comments, etc.)</summary>
        public Dictionary<string, string> DocumentProperties { get; } = new();

        // === Конструктор ===

        public FamilyInfo(string filePath)
        {
            // FileName and FileNameWithoutExtension are derived from FilePath, so null is rejected
            // here. An empty string is stored as given.
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));

            // A missing or unreadable file does not fail construction. FileSizeBytes then stays 0,
            // so FileSizeMB reads 0.0. The size is read once and is not refreshed if the file
            // changes later.
            if (File.Exists(filePath))
            {
                // FileSizeMB divides this byte count by 1 048 576. For example, 5 242 880 bytes
                // gives 5.0 MB.
                FileSizeBytes = new FileInfo(filePath).Length;
            }
        }
    }
}
