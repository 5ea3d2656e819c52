using System;
using System.Collections.Generic;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Конфигурация внутренних требований к семействам Revit
    /// </summary>
    public class RegulationConfig
    {
        /// <summary>Версия регламента</summary>
        public string Version { get; set; } = "1.0";

        /// <summary>Дата утверждения регламента</summary>
        public DateTime Date { get; set; } = DateTime.Now;

        /// <summary>Описание регламента</summary>
        public string Description { get; set; } = "Регламент по созданию семейств MEP";

        /// <summary>Обязательные параметры</summary>
        public List<ParameterRule> Parameters { get; set; } = new();

        /// <summary>Требования к коннекторам</summary>
        public List<ConnectorRule> Connectors { get; set; } = new();

        /// <summary>Обязательные детализирующие компоненты</summary>
        public List<DetailTypeRule> DetailTypes { get; set; } = new();

        /// <summary>Ограничения на файл</summary>
        public FileLimits Limits { get; set; } = new();

        /// <summary>
        /// Получить информацию о версии регламента для отображения в UI
        /// </summary>
        public string GetInfoString()
        {
            // The dots in the format are literal, so the date prints as day.month.year with
            // two-digit day and month and a four-digit year in any culture. Date defaults to
            // DateTime.Now when the object is created. If the configuration does not set Date, the
            // string shows the load day rather than an approval date. A null Version renders as a
            // bare "v".
            return $"Регламент v{Version} от {Date:dd.MM.yyyy}";
        }
    }

    /// <summary>
    /// Правило для параметра семейства
    /// </summary>
    public class ParameterRule
    {
        /// <summary>Название параметра</summary>
        public string ParameterName { get; set; } = string.Empty;

        /// <summary>Обязательный параметр</summary>
        public bool IsRequired { get; set; } = true;

        /// <summary>Дисциплина</summary>
        public MepDivision Division { get; set; }

        /// <summary>Значение по умолчанию (если применимо)</summary>
        public string DefaultValue { get; set; }

        /// <summary>Описание параметра</summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Правило для коннектора
    /// </summary>
    public class ConnectorRule
    {
        /// <summary>Категория коннектора (Air, Water, etc.)</summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>Дисциплина</summary>
        public MepDivision Division { get; set; }

        /// <summary>Классификация системы (если применимо)</summary>
        public string SystemClassification { get; set; }

        /// <summary>Направление потока (если применимо)</summary>
        public string FlowDirection { get; set; }

        /// <summary>Конфигурация потока (если применимо)</summary>
        public string FlowConfiguration { get; set; }
    }

    /// <summary>
    /// Правило для детализирующего компонента
    /// </summary>
    public class DetailTypeRule
    {
        /// <summary>Категория элемента</summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>Тип детализирующего компонента</summary>
        public string DetailType { get; set; } = string.Empty;

        /// <summary>Дисциплина</summary>
        public MepDivision Division { get; set; }
    }

    /// <summary>
    /// Ограничения на файл
    /// </summary>
    public class FileLimits
    {
        /// <summary>Максимальный размер файла в МБ</summary>
        public double MaxFileSizeMB { get; set; } = 5.0;

        /// <summary>Минимальная версия Revit</summary>
        public int MinRevitVersion { get; set; } = 2019;
    }
}
