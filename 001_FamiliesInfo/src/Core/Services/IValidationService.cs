using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис валидации семейств.
    /// </summary>
    public interface IValidationService
    {
        /// <summary>
        /// Validates a single file synchronously. IAsyncValidationService takes a sequence of paths
        /// instead.
        /// </summary>
        ValidationResult Validate(string filePath);
    }
}
