/*
 * Declares access to the current regulation config and a text summary of it.
 */
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис регламента.
    /// </summary>
    public interface IRegulationService
    {
        string RegulationInfo { get; }

        RegulationConfig GetCurrent();
    }
}
