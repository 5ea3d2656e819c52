using System;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Информация о параметре семейства
    /// </summary>
    public class FamilyParameterInfo
    {
        /// <summary>Имя параметра</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Тип параметра (Length, Number, Text, YesNo, Integer, etc.)</summary>
        public StorageType StorageType { get; set; }

        /// <summary>Является ли параметр Shared (общим для проекта)?</summary>
        public bool IsShared { get; set; }

        /// <summary>Является ли параметр Instance (экземпляра) или Type (типоразмера)?</summary>
        public bool IsInstance { get; set; }

        /// <summary>GUID для Shared параметров (null для обычных)</summary>
        public Guid? SharedParameterGuid { get; set; }

        /// <summary>Группа параметров (IFC, Общие, Данные, и т.д.)</summary>
        public string GroupName { get; set; }

        /// <summary>Значение параметра</summary>
        public object Value { get; set; }

        /// <summary>Имеет значение</summary>
        public bool HasValue { get; set; }
    }
}
