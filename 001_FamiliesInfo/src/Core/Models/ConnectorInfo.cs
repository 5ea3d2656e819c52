namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Информация о коннекторе MEP
    /// </summary>
    public class ConnectorInfo
    {
        /// <summary>ID коннектора</summary>
        public int Id { get; set; }

        /// <summary>Классификация системы (Air, Return Air, Hydronic Supply, etc.)</summary>
        public string SystemClassification { get; set; }

        /// <summary>Направление потока (Supply, Return, Bidirectional)</summary>
        public string FlowDirection { get; set; }

        /// <summary>Конфигурация расхода (Unidirectional, Bidirectional, Variable)</summary>
        public string FlowConfiguration { get; set; }

        /// <summary>Форма коннектора (Round, Rectangular, Oval)</summary>
        public string Shape { get; set; }

        /// <summary>Ширина (для Rectangular) в мм</summary>
        public double? Width { get; set; }

        /// <summary>Высота (для Rectangular и Oval) в мм</summary>
        public double? Height { get; set; }

        /// <summary>Радиус (для Round)</summary>
        public double? Radius { get; set; }

        /// <summary>Является ли коннектор основным?</summary>
        public bool IsPrimary { get; set; }

        /// <summary>ID связанного коннектора (для Duct-Duct connections)</summary>
        public int? LinkedConnectorId { get; set; }

        /// <summary>Координаты X (origin)</summary>
        public double? OriginX { get; set; }

        /// <summary>Координаты Y (origin)</summary>
        public double? OriginY { get; set; }

        /// <summary>Координаты Z (origin)</summary>
        public double? OriginZ { get; set; }

        /// <summary>Направление X (normal)</summary>
        public double? DirectionX { get; set; }

        /// <summary>Направление Y (normal)</summary>
        public double? DirectionY { get; set; }

        /// <summary>Направление Z (normal)</summary>
        public double? DirectionZ { get; set; }

        /// <summary>Домен (локальный/глобальный)</summary>
        public string Domain { get; set; }

        /// <summary>Угол (для коннекторов под углом)</summary>
        public double? Angle { get; set; }

        /// <summary>Описание коннектора</summary>
        public string Description { get; set; }

        /// <summary>Подключен ли коннектор к другому?</summary>
        public bool IsConnected { get; set; }

        /// <summary>Количество подключений (AllRefs.Size - 1)</summary>
        public int AllRefsCount { get; set; }
    }
}
