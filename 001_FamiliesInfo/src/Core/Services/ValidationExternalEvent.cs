using System;
using System.Collections.Generic;
using System.Threading;
using Autodesk.Revit.UI;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// ExternalEvent handler for background validation of family files.
    /// Processes files one at a time to avoid blocking the Revit UI thread.
    /// </summary>
    public class ValidationExternalEvent : IExternalEventHandler
    {
        private readonly IValidationService _validationService;
        private Queue<string>? _pendingFiles;
        private Action<ValidationResult>? _onResult;
        private Action? _onComplete;
        private CancellationToken _cancellationToken;
        private ExternalEvent? _externalEvent;

        /// <summary>
        /// Creates a new instance of <see cref="ValidationExternalEvent"/>.
        /// </summary>
        /// <param name="validationService">The validation service to use for validating family files.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="validationService"/> is null.</exception>
        public ValidationExternalEvent(IValidationService validationService)
        {
            _validationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
        }

        /// <summary>
        /// Sets the external event reference. This must be called after ExternalEvent creation.
        /// </summary>
        /// <param name="externalEvent">The external event instance.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="externalEvent"/> is null.</exception>
        public void SetExternalEvent(ExternalEvent externalEvent)
        {
            _externalEvent = externalEvent ?? throw new ArgumentNullException(nameof(externalEvent));
        }

        /// <summary>
        /// Sets up the validation task with the required parameters.
        /// </summary>
        /// <param name="filePaths">Collection of file paths to validate.</param>
        /// <param name="onResult">Callback invoked after each file is validated.</param>
        /// <param name="onComplete">Callback invoked when all files have been validated.</param>
        /// <param name="cancellationToken">Token to cancel the validation operation.</param>
        /// <exception cref="ArgumentNullException">Thrown when any required parameter is null.</exception>
        public void Setup(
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

            // The sequence is copied into a new queue here. Calling Setup again replaces any
            // unfinished queue and callbacks.
            _pendingFiles = new Queue<string>(filePaths);
            _onResult = onResult;
            _onComplete = onComplete;
            // Before Setup this is the default token, which is never cancelled.
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Clears the callback references. Called when window closes to prevent issues.
        /// </summary>
        public void ClearCallbacks()
        {
            // Any Execute already raised still runs afterwards. With the queue and callbacks null,
            // it does nothing.
            _pendingFiles = null;
            _onResult = null;
            _onComplete = null;
            _externalEvent = null;
        }

        /// <inheritdoc />
        public void Execute(UIApplication app)
        {
            // Check if cancelled
            if (_cancellationToken.IsCancellationRequested)
            {
                // Cancelling ends the chain without raising again. Files still queued are left
                // unvalidated.
                _onComplete?.Invoke();
                return;
            }

            // Process next file in queue
            if (_pendingFiles != null && _pendingFiles.Count > 0)
            {
                // Only one file per Execute. Revit calls Execute again after Raise, which keeps
                // each call short on the API thread.
                var filePath = _pendingFiles.Dequeue();

                try
                {
                    var result = _validationService.Validate(filePath);
                    _onResult?.Invoke(result);
                }
                catch (Exception ex)
                {
                    // Create error result and continue with other files
                    var familyInfo = new FamilyInfo(filePath);
                    var errorResult = new ValidationResult(familyInfo);
                    // Turning the exception into an error result keeps one bad file from stopping
                    // the rest of the queue.
                    errorResult.MarkAsError($"Validation failed: {ex.Message}");
                    _onResult?.Invoke(errorResult);
                }

                // Schedule next file if there are more
                if (_pendingFiles.Count > 0 && !_cancellationToken.IsCancellationRequested)
                {
                    // SetExternalEvent must have been called. With no event, processing stops
                    // after this file and onComplete is never invoked.
                    _externalEvent?.Raise();
                }
                else
                {
                    // All done
                    _onComplete?.Invoke();
                }
            }
            else
            {
                // An empty queue completes at once.
                _onComplete?.Invoke();
            }
        }

        /// <inheritdoc />
        public string GetName()
        {
            return "FamiliesInfo Validation";
        }
    }
}
