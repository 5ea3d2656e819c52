/*
 * Declares asynchronous validation of a set of family file paths, taking a callback for each
 * result, one for completion and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Асинхронная валидация через ExternalEvent Revit.
    /// </summary>
    public interface IAsyncValidationService
    {
        Task ValidateAsync(
            IEnumerable<string> filePaths,
            Action<ValidationResult> onResult,
            Action onComplete,
            CancellationToken cancellationToken);
    }
}
