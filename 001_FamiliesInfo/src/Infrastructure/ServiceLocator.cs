using System;
using Microsoft.Extensions.DependencyInjection;

namespace FamiliesInfo.Infrastructure
{
    /// <summary>
    /// Service locator for dependency injection in Revit addon context.
    /// Provides access to DI container from non-DI-aware parts of the application.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Holds the one provider shared by every caller. It is null until Initialize runs, and
        /// Reset or Dispose return it to null, after which Current throws again.
        /// </summary>
        private static IServiceProvider? _serviceProvider;

        /// <summary>
        /// Gets the current service provider instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when ServiceLocator has not been initialized.</exception>
        public static IServiceProvider Current
        {
            get
            {
                if (_serviceProvider == null)
                    throw new InvalidOperationException("ServiceLocator has not been initialized. Call Initialize() first.");

                return _serviceProvider;
            }
        }

        /// <summary>
        /// Gets whether the ServiceLocator has been initialized.
        /// </summary>
        public static bool IsInitialized => _serviceProvider != null;

        /// <summary>
        /// Initializes the service locator with a DI service provider.
        /// Should be called once during add-in initialization.
        /// </summary>
        /// <param name="serviceProvider">The DI service provider instance</param>
        /// <exception cref="ArgumentNullException">Thrown when serviceProvider is null.</exception>
        public static void Initialize(IServiceProvider serviceProvider)
        {
            // A second call replaces the stored provider without disposing the previous one.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// Gets a required service from the DI container.
        /// </summary>
        /// <typeparam name="T">The service type</typeparam>
        /// <returns>The service instance</returns>
        /// <exception cref="InvalidOperationException">Thrown when service is not registered.</exception>
        public static T GetService<T>() where T : class
        {
            // Throws InvalidOperationException in two cases: when the locator is not initialized
            // (via Current), and when T is not registered.
            return Current.GetRequiredService<T>();
        }

        /// <summary>
        /// Gets an optional service from the DI container.
        /// </summary>
        /// <typeparam name="T">The service type</typeparam>
        /// <returns>The service instance, or null if not registered</returns>
        public static T? TryGetService<T>() where T : class
        {
            // A null result only means T is not registered. When the locator is not initialized,
            // this still throws through Current.
            return Current.GetService<T>();
        }

        /// <summary>
        /// Resets the service locator.
        /// </summary>
        internal static void Reset()
        {
            // Drops the reference without disposing it, so whoever created the provider stays
            // responsible for disposing it.
            _serviceProvider = null;
        }

        /// <summary>
        /// Disposes the service provider if it is disposable.
        /// </summary>
        public static void Dispose()
        {
            // Disposing the container also disposes the disposable services it created.
            if (_serviceProvider is IDisposable disposable)
                disposable.Dispose();

            // Cleared even when the provider is not disposable, so later lookups fail instead of
            // reaching a disposed container.
            _serviceProvider = null;
        }
    }
}
