/*
 * Backs a settings window with two commands. One asks the user for a path and writes a rules
 * reference workbook, reporting success or the exception message through StatusMessage. The other
 * raises CloseRequested so the view can close itself. The three-argument constructor delegates to
 * the two-argument one, which only creates the commands. Bindings learn of changes through
 * PropertyChanged, which StatusMessage raises only when its text actually differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Core.Validators;
using FamiliesInfo.Export;
using Microsoft.Win32;

namespace FamiliesInfo.UI.ViewModels
{
    /// <summary>
    /// ViewModel для Настроек проверки - БЕЗ сервисов
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        #region Свойства

        /// <summary>
        /// Команды
        /// </summary>
        public ICommand ExportReferenceCommand { get; }
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Raised by ExecuteClose with empty arguments; it stays null until a view subscribes,
        /// which is why the invoke is null-conditional.
        /// </summary>
        public event EventHandler CloseRequested;
        

        /// <summary>
        /// Статус
        /// </summary>
        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                // Assigning the same text again raises no notification, so a repeated identical
                // message does not refresh the binding.
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Конструктор

        /// <summary>
        /// Конструктор для 2 аргументов
        /// </summary>
        public SettingsViewModel(ISettingsService settingsService,
                                IEnumerable<IFamilyValidator> validators)
        {
            // Команды
            ExportReferenceCommand = new RelayCommand(ExecuteExportReference);
            // RelayCommand wraps the private handlers so the view can bind to the ICommand
            // properties.
            CloseCommand = new RelayCommand(ExecuteClose);
        }

        /// <summary>
        /// Конструктор для 3 аргументов
        /// </summary>
        public SettingsViewModel(ISettingsService settingsService,
                                IValidationRulesService rulesService,
                                IEnumerable<IFamilyValidator> validators)
            : this(settingsService, validators)  // Вызываем предыдущий конструктор
        {
        }

        #endregion

        #region Методы

        private void ExecuteExportReference()
        {
            // The suggested file name ends with the current date in yyyy-MM-dd form, and the
            // filter restricts the dialog to .xlsx.
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Сохранить справочник правил",
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"Справочник_правил_валидации_{DateTime.Now:yyyy-MM-dd}.xlsx"
            };

            // ShowDialog returns bool?, so comparing it with true treats both cancel (false) and
            // null as "do not export".
            if (saveFileDialog.ShowDialog() == true)
            {
                // An exception from the exporter is caught and shown as status text instead of
                // escaping the command handler.
                try
                {
                    // Создаем экземпляр экспортера
                    var exporter = new RulesReferenceExporter();

                    // Вызываем экспорт
                    exporter.Export(saveFileDialog.FileName);

                    StatusMessage = "✅ Справочник успешно экспортирован";
                }
                catch (Exception ex)
                {
                    StatusMessage = $"❌ Ошибка экспорта: {ex.Message}";
                }
            }
        }



        private void ExecuteClose()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills propertyName with the caller's name, so the StatusMessage
            // setter raises the event for "StatusMessage" without passing it explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
