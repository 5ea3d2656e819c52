using System;
using System.Collections.Generic;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис файла общих параметров (ФОП).
    /// </summary>
    public interface ISharedParameterService
    {
        /// <summary>Загружен ли ФОП</summary>
        bool IsLoaded { get; }

        /// <summary>Информация о загруженном ФОП</summary>
        string FopInfo { get; }

        /// <summary>Количество параметров</summary>
        int ParameterCount { get; }

        /// <summary>Загрузить ФОП из файла</summary>
        bool Load(string fopFilePath);

        /// <summary>Найти параметр по имени</summary>
        SharedParameterDefinition? FindByName(string name);

        /// <summary>Найти параметр по GUID</summary>
        SharedParameterDefinition? FindByGuid(Guid guid);

        /// <summary>Параметры группы</summary>
        IReadOnlyList<SharedParameterDefinition> GetByGroup(string groupName);

        /// <summary>Группы параметров</summary>
        IReadOnlyList<SharedParameterGroup> GetGroups();

        /// <summary>Обязательные параметры раздела</summary>
        IReadOnlyList<SharedParameterDefinition> GetRequired(MepDivision division);
    }
}
