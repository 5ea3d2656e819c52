using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Implementation of asynchronous validation using Revit's ExternalEvent pattern.
    /// 
    /// CRITICAL: Revit API requires all modifications (including family document loading)
    /// to run from Revit's main thread. ExternalEvent ensures we raise events from the
    /// UI thread, and Revit marshals execution to its main thread safely.
    ///
    /// Usage:
    /// 1. Create instance with IValidationService
    /// 2. Call ValidateAsync with callbacks
    /// 3. Raise the ExternalEvent from UI thread
    /// 4. Callbacks will be invoked during ValidationExternalEvent.Execute()
    /// </summary>
    public class AsyncValidationService : IAsyncValidationService, IDisposable
    {
        private readonly ValidationExternalEvent _handler;
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private ExternalEvent _externalEvent;
        private readonly ILogService _logService;

        /// <summary>
        /// Creates a new AsyncValidationService with Revit ExternalEvent integration.
        /// </summary>
        /// <param name="validationService">The validation service to wrap</param>
        /// <param name="logService">Optional logging service</param>
        /// <exception cref="ArgumentNullException">If validationService is null</exception>
        public AsyncValidationService(IValidationService validationService, ILogService logService = null)
        {
            // The guard runs before anything is created, so a null service leaves no ExternalEvent
            // behind.
            if (validationService == null)
                throw new ArgumentNullException(nameof(validationService));

            _logService = logService;
            _handler = new ValidationExternalEvent(validationService);
            
            // Create ExternalEvent - MUST be created from UI thread at plugin context
            _externalEvent = ExternalEvent.Create(_handler);
            // The handler only receives the event once it exists, so this call must follow
            // ExternalEvent.Create.
            _handler.SetExternalEvent(_externalEvent);
            
            _logService?.Info("AsyncValidationService created with ExternalEvent");
        }

        /// <summary>
        /// Validate family files asynchronously using Revit ExternalEvent model.
        ///
        /// This method:
        /// 1. Stores callbacks in the handler
        /// 2. Raises the ExternalEvent
        /// 3. Revit calls handler.Execute() on UI thread
        /// 4. Callbacks are invoked during processing
        ///
        /// Note: This method is safe to call from any thread, but callbacks
        /// will be invoked from Revit's UI thread (marshalled automatically).
        /// </summary>
        public Task ValidateAsync(
            IEnumerable<string> filePaths,
            Action<ValidationResult> onResult,
            Action onComplete,
            CancellationToken cancellationToken)
        {
            if (filePaths == null)
                throw new ArgumentNullException(nameof(filePaths));
            if (onResult == null)
                throw new ArgumentNullException(nameof(onResult));
            if (onComplete == null)
                throw new ArgumentNullException(nameof(onComplete));

            // Create TaskCompletionSource to track completion
            var tcs = new TaskCompletionSource<bool>();

            // Setup handler callbacks
            _handler.Setup(filePaths, onResult, 
                onComplete: () => {
                    onComplete?.Invoke();
                    // The returned task completes only after the caller's onComplete has run.
                    // TrySetResult does not throw if completion is signalled twice.
                    tcs.TrySetResult(true);
                }, 
                cancellationToken);

            // Raise the event - Revit will call handler.Execute() on UI thread
            _externalEvent.Raise();

            // Returns before any file is processed. Raise only queues the request, and Revit calls
            // the handler later when it is idle.
            return tcs.Task;
        }

        /// <summary>
        /// Dispose the ExternalEvent and clean up resources.
        /// </summary>
        public void Dispose()
        {
            _logService?.Info("AsyncValidationService.Dispose() called");
            // Callbacks are cleared before the event is released.
            _handler?.ClearCallbacks();
            
            if (_externalEvent != null)
            {
                try
                {
                    _externalEvent.Dispose();
                    _logService?.Info("ExternalEvent disposed successfully");
                }
                catch (Exception ex)
                {
                    // Log but don't throw - disposal during shutdown may fail safely
                    _logService?.Warning($"ExternalEvent disposal warning: {ex.Message}");
                }
                // Clearing the field makes a repeated Dispose skip the event block.
                _externalEvent = null;
            }
        }
    }
}
