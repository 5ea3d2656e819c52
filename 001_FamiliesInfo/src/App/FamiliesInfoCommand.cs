/*
 * Revit external command that builds a dependency injection container of singleton services and
 * family validators, hands it to ServiceLocator, and then shows the main window modally with that
 * container. BuildServices is kept apart from the window code, so the container can be built
 * without loading WPF. Any exception from building, initializing or running the window is caught
 * in Execute, shown in a task dialog and returned to Revit as a failure.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Core.Validators;
using FamiliesInfo.Core.Validators.CategoryValidators;
using FamiliesInfo.Export;
using FamiliesInfo.Infrastructure;
using FamiliesInfo.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace FamiliesInfo.App
{
    /// <summary>
    /// External command for FamiliesInfo add-in
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FamiliesInfoCommand : IExternalCommand
    {
        /// <summary>
        /// Returns Succeeded only after the modal window has closed; it reflects no validation
        /// outcome, only that no exception escaped.
        /// </summary>
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                var services = BuildServices(commandData.Application.Application);
                // The locator is initialized before the window is created, so code that looks
                // services up through it already finds this run's container.
                ServiceLocator.Initialize(services);

                // Open main window
                ShowMainWindow(services);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // The short text goes back through message, while the dialog gets ex.ToString()
                // with the exception type and stack trace.
                message = ex.Message;
                TaskDialog.Show("FamiliesInfo Error", ex.ToString());
                return Result.Failed;
            }
        }

        // Окно WPF загружается только здесь: сборка контейнера от WPF не зависит
        private static void ShowMainWindow(IServiceProvider services)
        {
            var mainWindow = new MainWindow(services);
            // ShowDialog blocks until the user closes the window, which keeps Execute waiting for
            // the whole session.
            mainWindow.ShowDialog();
        }

        /// <summary>
        /// Builds the service container: Revit application, services and all validators
        /// </summary>
        public static ServiceProvider BuildServices(Autodesk.Revit.ApplicationServices.Application application)
        {
            // Every registration is a singleton, so each service has one instance per provider;
            // since Execute builds a new provider on each run, nothing is shared between runs.
            var services = new ServiceCollection();
            // The Revit Application is registered under its own type, so services can receive it
            // as a constructor argument.
            services.AddSingleton(application);
            services.AddSingleton<ILogService, LogService>();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IValidationRulesService, ValidationRulesService>();
            services.AddSingleton<IRegulationService, RegulationService>();
            services.AddSingleton<ISharedParameterService, SharedParameterService>();
            services.AddSingleton<INamingService, NamingService>();
            services.AddSingleton<IFamilyLoaderService, FamilyLoaderService>();
            services.AddSingleton<IValidationService, ValidationService>();
            services.AddSingleton<IReportExporter, ExcelReportExporter>();
            services.AddSingleton<IAsyncValidationService, AsyncValidationService>();

            // Общие валидаторы
            services.AddSingleton<IFamilyValidator, GeneralValidator>();
            // Many implementations share one interface: resolving IEnumerable<IFamilyValidator>
            // yields all of them in registration order, while resolving a single IFamilyValidator
            // yields only the last one registered.
            services.AddSingleton<IFamilyValidator, FilenameValidator>();
            services.AddSingleton<IFamilyValidator, PreviewValidator>();
            services.AddSingleton<IFamilyValidator, ParameterValidator>();
            services.AddSingleton<IFamilyValidator, NamingValidator>();
            services.AddSingleton<IFamilyValidator, NestedFamilyValidator>();
            services.AddSingleton<IFamilyValidator, DetailTypeValidator>();
            services.AddSingleton<IFamilyValidator, GeometryValidator>();
            services.AddSingleton<IFamilyValidator, LodValidator>();
            services.AddSingleton<IFamilyValidator, MaterialValidator>();
            services.AddSingleton<IFamilyValidator, ConnectorValidator>();

            // Валидаторы разделов
            services.AddSingleton<IFamilyValidator, HvacParameterValidator>();
            services.AddSingleton<IFamilyValidator, PlumbingParameterValidator>();
            services.AddSingleton<IFamilyValidator, ElectricalParameterValidator>();
            services.AddSingleton<IFamilyValidator, LowCurrentParameterValidator>();

            // Валидаторы категорий
            services.AddSingleton<IFamilyValidator, AirTerminalValidator>();
            services.AddSingleton<IFamilyValidator, DuctAccessoryValidator>();
            services.AddSingleton<IFamilyValidator, MechanicalEquipmentValidator>();
            services.AddSingleton<IFamilyValidator, PipeAccessoryValidator>();
            services.AddSingleton<IFamilyValidator, PlumbingEquipmentValidator>();
            services.AddSingleton<IFamilyValidator, PlumbingFixtureValidator>();
            services.AddSingleton<IFamilyValidator, SprinklerValidator>();
            services.AddSingleton<IFamilyValidator, ElectricalEquipmentValidator>();
            services.AddSingleton<IFamilyValidator, LowCurrentValidator>();
            services.AddSingleton<IFamilyValidator, FireAlarmValidator>();

            // Built with default options, so a missing constructor dependency is not reported here
            // but only when that service is first resolved.
            return services.BuildServiceProvider();
        }
    }
}
