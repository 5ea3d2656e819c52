using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис справочника именования.
    /// </summary>
    public interface INamingService
    {
        /// <summary>
        /// Checked separately from GetConfig. This interface exposes no load method.
        /// </summary>
        bool IsLoaded { get; }

        NamingConfig GetConfig();
    }
}
