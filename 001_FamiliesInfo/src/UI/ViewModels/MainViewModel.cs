/*
 * Runs the main window of a Revit family checker. Family (.rfa) paths come in from a folder tree,
 * a file dialog, the recent-folder list or drag-and-drop, and land in FamilyItems. The selected
 * items are validated one at a time on the calling thread, with the dispatcher pumped between
 * files, and the results fill ValidationResults, which can be exported to Excel. Services are
 * resolved once in the constructor and any of them may be missing, so each use is guarded.
 * CurrentState is the hub: its setter re-raises every Can* flag and rewrites StatusText, and
 * UpdateStatus derives the state from IsValidating, the results and the items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Core.Validators;
using FamiliesInfo.Export;
using Microsoft.Extensions.DependencyInjection;

namespace FamiliesInfo.UI.ViewModels;

/// <summary>
/// ViewModel for main window
/// </summary>
public class MainViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Kept for lookups made later on demand: the lazy SettingsViewModel and ExecuteSettings
    /// resolve validators and the rules service through it.
    /// </summary>
    private readonly IServiceProvider _services;
    /// <summary>
    /// Every service field is nullable because GetService returns null for an unregistered type.
    /// Each consumer checks before use and either shows an error status or falls back to a default
    /// text.
    /// </summary>
    private readonly IValidationService? _validationService;
    private readonly IReportExporter? _reportExporter;
    private readonly ISettingsService? _settingsService;
    private readonly IRegulationService? _regulationService;
    private readonly ILogService? _logService;
    private readonly ISharedParameterService? _sharedParameterService;
    private readonly IAsyncValidationService? _asyncValidationService;

    #region Properties

    /// <summary>
    /// Holds one entry per file path; AddFamilyFile rejects case-insensitive duplicates and hooks
    /// each entry's PropertyChanged.
    /// </summary>
    public ObservableCollection<FamilyItemViewModel> FamilyItems { get; } = [];
    /// <summary>
    /// Cleared at the start of every validation run and by Clear. The pass, warning and failure
    /// counts and CanExport are all computed from it.
    /// </summary>
    public ObservableCollection<ValidationResultViewModel> ValidationResults { get; } = [];
    public ObservableCollection<string> RecentFolders { get; } = [];
    
    /// <summary>
    /// Collection changes do not notify this computed flag, so LoadRecentFolders raises it by hand
    /// after refilling the list.
    /// </summary>
    public bool HasRecentFolders => RecentFolders.Count > 0;

    /// <summary>
    /// Gets current version of Revit from application context
    /// </summary>
    public static string CurrentRevitVersion { get; private set; } = "Unknown";
    
    /// <summary>
    /// Gets current Revit version year as integer
    /// </summary>
    public static int CurrentRevitVersionYear { get; private set; } = 2022;

    /// <summary>
    /// Backing cache for the lazily built SettingsViewModel; once set it is reused for the life of
    /// this instance.
    /// </summary>
    private SettingsViewModel? _settingsViewModel;
    public SettingsViewModel SettingsViewModel
    {
        get
        {
            // Built on first read, with three fallbacks. It uses the settings and rules services
            // when both resolve, the settings service alone when only that one does, and otherwise
            // a new SettingsService with an empty validator list.
            if (_settingsViewModel is null)
            {
                var rulesService = _services.GetService<IValidationRulesService>();
                var validators = _services.GetServices<IFamilyValidator>();
                if (_settingsService is not null && rulesService is not null)
                {
                    _settingsViewModel = new SettingsViewModel(_settingsService, rulesService, validators);
                }
                else if (_settingsService is not null)
                {
                    _settingsViewModel = new SettingsViewModel(_settingsService, validators);
                }
                else
                {
                    _settingsViewModel = new SettingsViewModel(new SettingsService(), Enumerable.Empty<IFamilyValidator>());
                }
            }
            return _settingsViewModel;
        }
    }

    /// <summary>
    /// Список доступных отделов
    /// </summary>
    public List<DivisionItem> DivisionOptions { get; } = [
        new DivisionItem(MepDivision.HVAC, "ОВ - Вентиляция"),
        new DivisionItem(MepDivision.Plumbing, "ВК - Водоснабжение"),
        new DivisionItem(MepDivision.Electrical, "ЭЛ - Электроснабжение"),
        new DivisionItem(MepDivision.LowCurrent, "СС - Слаботочные")
    ];

    /// <summary>
    /// Starts null, so mismatch checks are skipped until a division is chosen.
    /// </summary>
    private DivisionItem? _selectedDivision;
    public DivisionItem? SelectedDivision
    {
        get => _selectedDivision;
        set
        {
            // Writing the same value again returns early, so the settings file is not rewritten
            // and the mismatch flags are not recomputed.
            if (_selectedDivision != value)
            {
                _selectedDivision = value;
                OnPropertyChanged();
                // The choice is persisted before the items are rechecked, so it survives even if
                // recomputing the mismatch flags fails.
                SaveDivisionSelection();
                UpdateAllMismatchStatuses();
            }
        }
    }

    private FamilyItemViewModel? _selectedFamily;
    public FamilyItemViewModel? SelectedFamily
    {
        get => _selectedFamily;
        set
        {
            // These plain setters raise PropertyChanged on every write, even when the value is
            // unchanged.
            _selectedFamily = value;
            OnPropertyChanged();
        }
    }

    private ValidationResultViewModel? _selectedResult;
    public ValidationResultViewModel? SelectedResult
    {
        get => _selectedResult;
        set
        {
            _selectedResult = value;
            OnPropertyChanged();
        }
    }

    private string _statusText = "Готов к работе. Добавьте семейства для проверки.";
    public string StatusText
    {
        get => _statusText;
        set
        {
            _statusText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Raises only its own name. CanValidate, which reads this flag, is refreshed only when
    /// CurrentState changes.
    /// </summary>
    private bool _isValidating;
    public bool IsValidating
    {
        get => _isValidating;
        set
        {
            _isValidating = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Percentage from 0 to 100, computed per file in ExecuteValidate.
    /// </summary>
    private double _progress;
    public double Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            OnPropertyChanged();
        }
    }

    private string _progressText = string.Empty;
    public string ProgressText
    {
        get => _progressText;
        set
        {
            _progressText = value;
            OnPropertyChanged();
        }
    }

    private AppState _currentState;
    public AppState CurrentState
    {
        get => _currentState;
        set
        {
            // A repeated write is ignored and does not refresh StatusText. That is why
            // UpdateStatus and ExecuteClear call UpdateStatusMessage themselves after setting the
            // state.
            if (_currentState != value)
            {
                _currentState = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanAddFiles));
                OnPropertyChanged(nameof(CanClear));
                OnPropertyChanged(nameof(CanValidate));
                OnPropertyChanged(nameof(CanCancel));
                OnPropertyChanged(nameof(CanExport));
                OnPropertyChanged(nameof(CanOpenSettings));
                OnPropertyChanged(nameof(HasSelectedFamilies));
                OnPropertyChanged(nameof(ValidateButtonText));
                // UpdateStatusMessage leaves the text alone in the Error state, so an error
                // message written just before switching to Error stays visible.
                UpdateStatusMessage();
            }
        }
    }

    /// <summary>
    /// Adding is blocked only while files are being loaded or validated.
    /// </summary>
    public bool CanAddFiles => _currentState is AppState.Idle or AppState.Ready or AppState.Completed or AppState.Error;
    /// <summary>
    /// The or-pattern binds inside the is-pattern, so this reads as Count &gt; 0 &amp;&amp; (state
    /// is Ready, Completed or Error).
    /// </summary>
    public bool CanClear => FamilyItems.Count > 0 && _currentState is AppState.Ready or AppState.Completed or AppState.Error;
    /// <summary>
    /// Requires at least one checked item in the Ready or Completed state, as well as no run in
    /// progress.
    /// </summary>
    public bool CanValidate => !IsValidating && HasSelectedFamilies && _currentState is AppState.Ready or AppState.Completed;
    public bool CanCancel => _currentState == AppState.Validating;
    /// <summary>
    /// Export needs results and is allowed in Ready as well as Completed.
    /// </summary>
    public bool CanExport => ValidationResults.Count > 0 && _currentState is AppState.Completed or AppState.Ready;
    /// <summary>
    /// Settings stay closed only during the Loading and Validating states.
    /// </summary>
    public bool CanOpenSettings => _currentState != AppState.Validating && _currentState != AppState.Loading;

    /// <summary>
    /// Starts true, matching AddFamilyFile, which checks every new item. Only the select-all,
    /// deselect-all and invert commands change it; toggling a single item does not.
    /// </summary>
    private bool _isAllSelected = true;

    /// <summary>
    /// Both selection values enumerate FamilyItems on each read, so bindings pay a full scan for
    /// every notification.
    /// </summary>
    public bool HasSelectedFamilies => FamilyItems.Any(item => item.IsSelected);
    
    public int SelectedFamiliesCount => FamilyItems.Count(item => item.IsSelected);
    
    /// <summary>
    /// Информация о текущем регламенте и ФОП
    /// </summary>
    public string RegulationInfo => _regulationService?.RegulationInfo ?? "Регламент по умолчанию";
    /// <summary>
    /// Shows a fallback text when the shared-parameter service did not resolve or its FopInfo is
    /// null.
    /// </summary>
    public string FopInfo => _sharedParameterService?.FopInfo ?? "ФОП не загружен";
    public string CurrentRevitVersionText => $"Revit {CurrentRevitVersion}";

    /// <summary>
    /// Counted from ValidationResults on each read and raised by hand after validation and Clear. A
    /// result with status Error falls into none of these three counts.
    /// </summary>
    public int PassedCount => ValidationResults.Count(r => r.Status == ValidationStatus.Valid);
    public int WarningCount => ValidationResults.Count(r => r.Status == ValidationStatus.ValidWithWarnings);
    public int FailedCount => ValidationResults.Count(r => r.Status == ValidationStatus.Invalid);
    /// <summary>
    /// Reflects each item's flag as last set by UpdateMismatchStatus; it is raised after validation
    /// and after a division change.
    /// </summary>
    public int MismatchedCount => FamilyItems.Count(f => f.HasCategoryMismatch);

    /// <summary>
    /// With three families checked this gives "▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ (3)"; with none checked the
    /// count is dropped.
    /// </summary>
    public string ValidateButtonText => HasSelectedFamilies 
        ? $"▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ ({SelectedFamiliesCount})"
        : "▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ";

    public bool IsAllSelected
    {
        get => _isAllSelected;
        set
        {
            // Raises only on a real change; it does not touch the items themselves.
            if (_isAllSelected != value)
            {
                _isAllSelected = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each command pairs a private Execute method with a predicate that reads the Can* flags
    /// above, so enablement follows CurrentState and the selection.
    /// </summary>
    public ICommand SelectFolderCommand { get; }
    public ICommand AddFilesCommand { get; }
    public ICommand ClearCommand { get; }
    public ICommand ValidateCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand SettingsCommand { get; }
    public ICommand SelectAllCommand { get; }
    public ICommand DeselectAllCommand { get; }
    public ICommand InvertSelectionCommand { get; }
    public ICommand RemoveSelectedCommand { get; }
    public ICommand HelpCommand { get; }
    public ICommand OpenRecentFolderCommand { get; }

    #endregion

    /// <summary>
    /// Fails fast on a null provider. Every other dependency is optional and resolved once here.
    /// </summary>
    public MainViewModel(IServiceProvider services)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
        
        // Загружаем сервисы через DI без блокировок
        _validationService = services.GetService<IValidationService>();
        // Each lookup may yield null, and nothing retries later, so an unregistered service stays
        // unavailable for this instance's lifetime.
        _reportExporter = services.GetService<IReportExporter>();
        _settingsService = services.GetService<ISettingsService>();
        _regulationService = services.GetService<IRegulationService>();
        _logService = services.GetService<ILogService>();
        _sharedParameterService = services.GetService<ISharedParameterService>();
        _asyncValidationService = services.GetService<IAsyncValidationService>();

        // Get current Revit version from Application service
        var revitApp = services.GetService<Autodesk.Revit.ApplicationServices.Application>();
        // The version properties are static, so every constructed instance overwrites them for all
        // instances. Without a resolved Revit application they keep "Unknown" and 2022.
        if (revitApp is not null)
        {
            CurrentRevitVersion = revitApp.VersionNumber;
            
            // Parse Revit version to get year (e.g., "2024" from "Autodesk Revit 2024")
            if (int.TryParse(revitApp.VersionNumber, out var year))
            {
                // The year changes only when VersionNumber parses as an integer; otherwise the
                // previous or default year remains.
                CurrentRevitVersionYear = year;
            }
        }

        // Log calls are null-conditional throughout, so a missing log service silences logging
        // without failing.
        _logService?.Info("Проверка семейств started");

        // Инициализация команд
        SelectFolderCommand = new RelayCommand(ExecuteSelectFolder, () => CanAddFiles);
        AddFilesCommand = new RelayCommand(ExecuteAddFiles, () => CanAddFiles);
        ClearCommand = new RelayCommand(ExecuteClear, () => CanClear);
        ValidateCommand = new RelayCommand(ExecuteValidate, () => CanValidate);
        CancelCommand = new RelayCommand(ExecuteCancel, () => CanCancel);
        ExportCommand = new RelayCommand(ExecuteExport, () => CanExport);
        SettingsCommand = new RelayCommand(ExecuteSettings, () => CanOpenSettings);
        // Selection commands need at least one item, and removal needs a checked one.
        SelectAllCommand = new RelayCommand(ExecuteSelectAll, () => FamilyItems.Count > 0);
        DeselectAllCommand = new RelayCommand(ExecuteDeselectAll, () => FamilyItems.Count > 0);
        InvertSelectionCommand = new RelayCommand(ExecuteInvertSelection, () => FamilyItems.Count > 0);
        RemoveSelectedCommand = new RelayCommand(ExecuteRemoveSelected, () => HasSelectedFamilies);
        HelpCommand = new RelayCommand(ExecuteHelp);
        // The typed command receives the folder path from the binding's command parameter, and it
        // shares the same gate as the other add commands.
        OpenRecentFolderCommand = new RelayCommand<string>(ExecuteOpenRecentFolder, _ => CanAddFiles);

        // The list is filled once here and then refreshed after each folder load.
        LoadRecentFolders();
    }

    #region Recent Folders

    private void LoadRecentFolders()
    {
        // Clearing first makes the list mirror the settings service's current list exactly, in its
        // order, without stacking entries from earlier loads.
        RecentFolders.Clear();

        var folders = _settingsService?.GetRecentFolders();
        if (folders is not null)
        {
            foreach (var folder in folders)
            {
                RecentFolders.Add(folder);
            }
        }

        OnPropertyChanged(nameof(HasRecentFolders));
    }

    private void ExecuteOpenRecentFolder(string? folderPath)
    {
        // A null, empty or no-longer-existing path only sets a message. The state is unchanged and
        // the entry stays in the recent list.
        if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
        {
            StatusText = $"Папка не найдена: {folderPath}";
            return;
        }

        // Shares the full folder pipeline, including re-adding the path to the recent history.
        LoadFilesFromFolder(folderPath);
    }

    #endregion

    #region Help Dialog

    private void ExecuteHelp()
    {
        try
        {
            // The About window is owned by the currently active WPF window when there is one, so
            // it centres and stays on top; otherwise it opens unowned.
            Views.AboutWindow aboutWindow = new();
            var owner = System.Windows.Application.Current?.Windows
                .OfType<Window>()
                .FirstOrDefault(IsActiveWindow);
            if (owner is not null)
            {
                aboutWindow.Owner = owner;
            }
            aboutWindow.ShowDialog();
        }
        catch (Exception ex)
        {
            // Any failure to build or show the window is reported only in the status text, and the
            // state is left as it was.
            StatusText = $"Ошибка: {ex.Message}";
        }
    }

    // Не лямбда: тип Window не должен попадать в общий класс лямбд модели (очередь работает без WPF)
    private static bool IsActiveWindow(Window window) => window.IsActive;

    #endregion

    #region Folder Selection

    private void ExecuteSelectFolder()
    {
        // The WinForms dialog holds native resources; the using declaration disposes it when the
        // method exits.
        using var dialog = new System.Windows.Forms.FolderBrowserDialog();
        dialog.Description = "Выберите папку с семействами";
        dialog.ShowNewFolderButton = false;

        var owner = System.Windows.Application.Current?.Windows
            .OfType<Window>()
            .FirstOrDefault(IsActiveWindow);

        // The owner's HWND is wrapped so that the WinForms dialog becomes modal to the WPF window;
        // without an active window it opens unowned.
        var result = owner is not null
            ? dialog.ShowDialog(new Win32WindowWrapper(new System.Windows.Interop.WindowInteropHelper(owner).Handle))
            : dialog.ShowDialog();

        // Cancel or close ends the method without touching state or status.
        if (result != System.Windows.Forms.DialogResult.OK)
            return;

        LoadFilesFromFolder(dialog.SelectedPath);
    }

    /// <summary>
    /// Файлы семейств в папке и во всех подпапках; подпапки без доступа пропускаются
    /// </summary>
    internal static List<string> GetFamilyFiles(string folderPath)
    {
        // Each folder's own .rfa files come first, then each subfolder's files in depth-first
        // order. Errors on the top folder itself propagate to the caller.
        var files = new List<string>(Directory.GetFiles(folderPath, "*.rfa"));
        foreach (var subfolder in Directory.GetDirectories(folderPath))
        {
            try
            {
                // An UnauthorizedAccessException anywhere in a subtree drops that whole subtree,
                // including files already gathered inside it, and keeps scanning its siblings.
                files.AddRange(GetFamilyFiles(subfolder));
            }
            catch (UnauthorizedAccessException)
            {
                // Нет доступа к папке - пропускаем
            }
        }
        return files;
    }

    /// <summary>
    /// Loading is set first so the add, clear and validate commands are disabled while the folder
    /// is scanned.
    /// </summary>
    private void LoadFilesFromFolder(string folderPath)
    {
        try
        {
            _logService?.Action($"Select folder: {folderPath}");
            CurrentState = AppState.Loading;

            // Сохраняем в историю
            _settingsService?.AddRecentFolder(folderPath);
            // Reloads so the new path appears in the recent list right away.
            LoadRecentFolders();

            // Перечисляем файлы семейств во всех подпапках
            IEnumerable<string> allRfaFiles;
            try
            {
                // Enumeration finishes before any item is added, so an unreadable top folder
                // leaves FamilyItems unchanged.
                allRfaFiles = GetFamilyFiles(folderPath);
            }
            catch (Exception ex)
            {
                _logService?.Error($"Cannot access folder: {ex.Message}", ex);
                StatusText = $"Ошибка доступа к папке: {ex.Message}";
                // The return still runs the finally block, which then skips UpdateStatus because
                // the state is Error, so this message stays.
                CurrentState = AppState.Error;
                return;
            }

            // scannedCount includes duplicates and addedCount does not. For example, 25 files with
            // 5 already listed are logged as 20 added and 25 scanned.
            var scannedCount = 0;
            var addedCount = 0;

            foreach (var file in allRfaFiles)
            {
                try
                {
                    scannedCount++;
                    ProgressText = $"Сканирование: {scannedCount}";

                    if (AddFamilyFile(file))
                        addedCount++;

                    // Обновляем UI каждые 10 файлов
                    if (scannedCount % 10 == 0)
                    {
                        // An empty Invoke at Background priority lets queued rendering and input
                        // run before the loop continues. It happens every tenth file: 10, 20, 30
                        // and so on.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Нет доступа к файлу - пропускаем
                    continue;
                }
                catch (Exception ex)
                {
                    // A file that fails to add is logged and skipped; the rest of the folder is
                    // still processed.
                    _logService?.Warning($"Cannot add file {file}: {ex.Message}");
                    continue;
                }
            }

            _logService?.Info($"Added {addedCount} files from folder (scanned {scannedCount})");
            ProgressText = string.Empty;
        }
        catch (Exception ex)
        {
            _logService?.Error($"Folder selection failed: {ex.Message}", ex);
            StatusText = $"Ошибка: {ex.Message}";
            CurrentState = AppState.Error;
        }
        finally
        {
            ProgressText = string.Empty;
            // Outside an error this picks Completed if old results remain, Ready if items exist,
            // and Idle otherwise.
            if (CurrentState != AppState.Error)
            {
                UpdateStatus();
            }
        }
    }

    private void ExecuteAddFiles()
    {
        // Only files with the .rfa extension are offered, and several can be picked at once.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Выберите семейства",
            Filter = "Revit Families (*.rfa)|*.rfa",
            Multiselect = true
        };

        if (dialog.ShowDialog() == true)
        {
            _logService?.Action($"Add files: {dialog.FileNames.Length} selected");
            // The state is set before the loop so that the Loading status text includes the
            // progress.
            CurrentState = AppState.Loading;
            var totalFiles = dialog.FileNames.Length;
            var addedCount = 0;
            foreach (var file in dialog.FileNames)
            {
                addedCount++;
                // current can never exceed totalFiles, so the text runs from "1 / N" to "N / N".
                var current = Math.Min(addedCount, totalFiles);
                ProgressText = $"{current} / {totalFiles}";
                // The state is already Loading, so the setter would not refresh the text; it is
                // refreshed directly.
                UpdateStatusMessage();
                // The duplicate result is ignored here, so a file already listed still advances
                // the progress and is counted in the log line.
                AddFamilyFile(file);
            }

            _logService?.Info($"Added {dialog.FileNames.Length} files");
            ProgressText = string.Empty;
            // Moves from Loading to Completed, Ready or Idle and rewrites the status text.
            UpdateStatus();
        }
    }

    /// <summary>
    /// Returns true only when a new item was appended. It raises no selection or status changes
    /// itself, so callers follow it with UpdateStatus or RefreshAfterDrop.
    /// </summary>
    private bool AddFamilyFile(string filePath)
    {
        // Не добавляем дубликаты
        foreach (var item in FamilyItems)
        {
            // Compares the path strings directly, ignoring case. Two spellings of the same file,
            // such as relative and absolute forms, count as different.
            if (item.FilePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                return false;
        }

        var familyItem = new FamilyItemViewModel(filePath);
        familyItem.IsSelected = true; // По умолчанию выбраны все
        // This subscription is paired with the unsubscriptions in ExecuteRemoveSelected,
        // ExecuteClear and Dispose.
        familyItem.PropertyChanged += OnFamilyItemPropertyChanged;

        FamilyItems.Add(familyItem);
        return true;
    }

    private void OnFamilyItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only checkbox changes refresh the counters; status and category changes on an item are
        // ignored here.
        if (e.PropertyName == nameof(FamilyItemViewModel.IsSelected))
        {
            RefreshSelectionState();
        }
    }

    /// <summary>
    /// Called once per dropped file. The caller must then call RefreshAfterDrop once, or the state
    /// and status text stay stale.
    /// </summary>
    public void AddDroppedFile(string filePath)
    {
        AddFamilyFile(filePath);
    }

    public void RefreshAfterDrop()
    {
        UpdateStatus();
    }

    #endregion

    #region Selection

    private void ExecuteSelectAll()
    {
        // Each assignment that changes an item fires OnFamilyItemPropertyChanged, so the selection
        // state is refreshed once per item and then once more at the end.
        foreach (var item in FamilyItems)
        {
            item.IsSelected = true;
        }
        
        IsAllSelected = true;
        RefreshSelectionState();
    }

    private void ExecuteDeselectAll()
    {
        foreach (var item in FamilyItems)
        {
            item.IsSelected = false;
        }
        
        IsAllSelected = false;
        RefreshSelectionState();
    }

    private void ExecuteInvertSelection()
    {
        foreach (var item in FamilyItems)
        {
            item.IsSelected = !item.IsSelected;
        }

        // True only if every item was unchecked before the inversion.
        IsAllSelected = FamilyItems.All(i => i.IsSelected);
        RefreshSelectionState();
    }

    private void ExecuteRemoveSelected()
    {
        // The snapshot is needed because removing from the ObservableCollection while enumerating
        // it would throw.
        var selected = FamilyItems.Where(i => i.IsSelected).ToList();
        foreach (var item in selected)
        {
            // Сначала отписываемся, затем удаляем
            item.PropertyChanged -= OnFamilyItemPropertyChanged;
            FamilyItems.Remove(item);
        }
        RefreshSelectionState();
        // Results of removed families are kept, so the state may stay Completed after removal.
        UpdateStatus();
    }

    /// <summary>
    /// These three values are computed properties, and changes to the items' IsSelected do not
    /// notify them by themselves, so they are raised here by hand.
    /// </summary>
    private void RefreshSelectionState()
    {
        OnPropertyChanged(nameof(HasSelectedFamilies));
        OnPropertyChanged(nameof(SelectedFamiliesCount));
        OnPropertyChanged(nameof(ValidateButtonText));
        UpdateStatusMessage();
    }

    #endregion

    #region Clear

    private void ExecuteClear()
    {
        // Отписываемся от событий перед очисткой
        foreach (var item in FamilyItems)
        {
            item.PropertyChanged -= OnFamilyItemPropertyChanged;
        }

        // Handlers are detached before Clear, because Clear drops the items without a per-item
        // removal step.
        FamilyItems.Clear();
        ValidationResults.Clear();
        OnPropertyChanged(nameof(PassedCount));
        OnPropertyChanged(nameof(WarningCount));
        OnPropertyChanged(nameof(FailedCount));
        // Resetting to Idle refreshes every Can* flag.
        CurrentState = AppState.Idle;
        // Called directly because the setter skips the refresh when the state is already Idle.
        UpdateStatusMessage();
    }

    #endregion

    #region Validation

    private void ExecuteValidate()
    {
        // Pumping the dispatcher inside the loop lets queued commands run, so this guard stops a
        // second run from starting inside the first.
        if (IsValidating) return;

        // Cleared before the selection check, so even an empty selection discards the previous
        // results.
        ValidationResults.Clear();

        var selectedItems = FamilyItems.Where(item => item.IsSelected).ToList();
        if (selectedItems.Count == 0)
        {
            StatusText = "Выберите семейства для проверки";
            CurrentState = AppState.Ready;
            return;
        }

        if (_validationService is null)
        {
            _logService?.Error("Validation service not available", null);
            StatusText = "Ошибка: сервис валидации недоступен";
            CurrentState = AppState.Error;
            return;
        }

        _logService?.Action($"Start validation: {selectedItems.Count} families");

        // Устанавливаем статус "В процессе" для всех выбранных элементов
        foreach (var item in selectedItems)
        {
            // Every checked item shows InProgress before the first file is opened. Items not yet
            // reached keep that status until their turn or until a cancel.
            item.Status = ValidationStatus.InProgress;
        }

        IsValidating = true;
        CurrentState = AppState.Validating;
        Progress = 0;
        ProgressText = string.Empty;
        // Reset here so a cancel from an earlier run does not stop this one at once.
        _cancelRequested = false;

        var totalCount = selectedItems.Count;
        // These counters feed only the closing log line; the visible counts come from
        // ValidationResults.
        int validCount = 0, errorCount = 0, invalidCount = 0;
        var processedCount = 0;

        // Синхронная валидация с обновлением UI после каждого файла
        foreach (var item in selectedItems)
        {
            // The loop keeps going after a cancel instead of breaking, so every remaining item is
            // reset to Pending rather than left InProgress.
            if (_cancelRequested)
            {
                _logService?.Info("Validation cancelled by user");
                item.Status = ValidationStatus.Pending;
                continue;
            }

            try
            {
                // Blocking call, one file at a time; the UI responds only at the dispatcher pump
                // below.
                var result = _validationService.Validate(item.FilePath);

                ValidationResults.Add(new ValidationResultViewModel(result));
                item.Status = result.Status;

                // Обновляем категорию элемента для отображения в UI
                if (result.Family.Category is not null)
                {
                    // Category info is set only when validation reports a category, and the
                    // mismatch flag is updated only if a division is selected.
                    item.SetCategoryInfo(result.Family.Category, result.Family.CategoryName);
                    // Обновляем статус несоответствия с выбранным отделом
                    if (_selectedDivision is not null)
                    {
                        item.UpdateMismatchStatus(_selectedDivision.Division);
                    }
                }

                // For the log, Valid counts as valid and Error as an error; every other status,
                // warnings included, counts as invalid.
                if (result.Status == ValidationStatus.Valid)
                    validCount++;
                else if (result.Status == ValidationStatus.Error)
                    errorCount++;
                else
                    invalidCount++;

                processedCount++;
                var current = Math.Min(processedCount, totalCount);
                // Example: the third of eight files gives 3 / 8 × 100 = 37.5, shown as "3 / 8".
                Progress = ((double)current / totalCount) * 100;
                ProgressText = $"{current} / {totalCount}";
                UpdateStatusMessage();

                // Обновляем UI для отображения встроенного элемента статуса и обрабатываем ввод (кнопка «Отмена»)
                System.Windows.Application.Current?.Dispatcher?.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                // A thrown file adds no result and does not update Progress or ProgressText, so
                // the bar stays where it was until the next successful file.
                processedCount++;
                item.Status = ValidationStatus.Error;
                errorCount++;
                _logService?.Error($"Validation error: {item.FileName}", ex);
                // This message lasts only until the next status update; UpdateStatus at the end of
                // the run replaces it.
                StatusText = $"Ошибка: {item.FileName} - {ex.Message}";
            }
        }

        _logService?.Info($"Validation complete: {validCount} valid, {invalidCount} invalid, {errorCount} errors");

        // Cleared before UpdateStatus so the state leaves Validating: it becomes Completed with
        // any result, or Ready if every file threw or the run was cancelled before the first file.
        IsValidating = false;
        ProgressText = string.Empty;
        OnPropertyChanged(nameof(PassedCount));
        OnPropertyChanged(nameof(WarningCount));
        OnPropertyChanged(nameof(FailedCount));
        // The counts are computed properties, so they are raised once after the run rather than
        // per file.
        OnPropertyChanged(nameof(MismatchedCount));
        UpdateStatus();
    }

    /// <summary>
    /// Written by ExecuteCancel and read between files. ExecuteCancel can only run during a
    /// validation because the loop pumps the dispatcher.
    /// </summary>
    private bool _cancelRequested;

    private void ExecuteCancel()
    {
        // Only sets the flag; the file being validated finishes first, and the loop stops at the
        // next item.
        _cancelRequested = true;
        StatusText = "Отмена...";
    }

    #endregion

    #region Export

    private void ExecuteExport()
    {
        // Guards direct calls; the command is already disabled when there are no results.
        if (ValidationResults.Count == 0)
        {
            StatusText = "Нет результатов для экспорта";
            return;
        }

        // The default file name carries a timestamp so repeated exports do not collide.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Сохранить отчет",
            Filter = "Excel Files (*.xlsx)|*.xlsx",
            FileName = $"Проверка_семейств_{DateTime.Now:yyyy-MM-dd_HH-mm}.xlsx"
        };

        if (dialog.ShowDialog() == true)
        {
            // The exporter is checked only after the user picks a path, so a missing service is
            // reported after the dialog.
            if (_reportExporter is null)
            {
                _logService?.Error("Report exporter not available", null);
                StatusText = "Ошибка: сервис экспорта недоступен";
                CurrentState = AppState.Error;
                return;
            }

            _logService?.Action($"Export to: {dialog.FileName}");
            try
            {
                // The view models are unwrapped so the exporter receives the core validation
                // results in on-screen order.
                var results = ValidationResults.Select(vm => vm.Result).ToList();
                _reportExporter.Export(results, dialog.FileName);
                _logService?.Info($"Report exported: {results.Count} results");
                StatusText = $"✅ Отчет сохранен: {dialog.FileName}";
            }
            catch (Exception ex)
            {
                _logService?.Error($"Export failed: {ex.Message}", ex);
                StatusText = $"❌ Ошибка экспорта: {ex.Message}";
                // A failed export switches to Error, which disables export until another action
                // changes the state.
                CurrentState = AppState.Error;
            }
        }
    }

    #endregion

    #region Settings

    private void ExecuteSettings()
    {
        if (_settingsService is null)
        {
            StatusText = "❌ Ошибка: сервис настроек недоступен";
            CurrentState = AppState.Error;
            return;
        }

        // Validators are requested as a registered IEnumerable, and a null result aborts with an
        // error status.
        var validators = _services.GetService<IEnumerable<IFamilyValidator>>();
        if (validators is null)
        {
            StatusText = "❌ Ошибка: валидаторы недоступны";
            CurrentState = AppState.Error;
            return;
        }

        // Builds a fresh SettingsViewModel each time, without the rules service, rather than
        // reusing the lazy SettingsViewModel property.
        var settingsWindow = new Views.SettingsWindow(new SettingsViewModel(_settingsService, validators));
        if (System.Windows.Application.Current?.MainWindow is not null)
        {
            settingsWindow.Owner = System.Windows.Application.Current.MainWindow;
        }

        // Only a true dialog result changes the status; any other result leaves it as it was.
        if (settingsWindow.ShowDialog() == true)
        {
            StatusText = "✅ Настройки сохранены";
        }
    }

    #endregion

    #region Division Selection

    private void SaveDivisionSelection()
    {
        // A missing service or division makes this a no-op.
        if (_settingsService is null || _selectedDivision is null) return;

        // Loads, changes and saves the whole settings object, so other settings are written back
        // as they were loaded.
        var settings = _settingsService.Load();
        settings.SelectedDivision = _selectedDivision.Division;
        _settingsService.Save(settings);
    }

    #endregion

    #region Mismatch Handling

    private void UpdateAllMismatchStatuses()
    {
        // With no division selected, the existing mismatch flags are left unchanged.
        if (_selectedDivision is null) return;

        foreach (var item in FamilyItems)
        {
            item.UpdateMismatchStatus(_selectedDivision.Division);
        }

        OnPropertyChanged(nameof(MismatchedCount));
    }

    #endregion

    #region Status

    private void UpdateStatus()
    {
        // The checks run in priority order: an active run, then results, then items, then an empty
        // list.
        if (IsValidating)
        {
            CurrentState = AppState.Validating;
        }
        else if (ValidationResults.Count > 0)
        {
            CurrentState = AppState.Completed;
        }

        else if (FamilyItems.Count > 0)
        {
            CurrentState = AppState.Ready;
        }
        else
        {
            CurrentState = AppState.Idle;
        }

        // Called directly because the CurrentState setter skips the refresh when the state does
        // not change.
        UpdateStatusMessage();
    }

    private void UpdateStatusMessage()
    {
        switch (_currentState)
        {
            case AppState.Idle:
                StatusText = "Готов к работе. Добавьте семейства для проверки.";
                break;
            case AppState.Loading:
                // Includes ProgressText, so the same method produces the live "n / total" text
                // during loading and validation.
                StatusText = $"Добавление файлов... {ProgressText}";
                break;
            case AppState.Ready:
                var selectedCount = SelectedFamiliesCount;
                // With no item checked, the text shows the queue size and asks for a selection
                // instead.
                if (selectedCount > 0)
                {
                    StatusText = $"Выбрано {selectedCount} семейств. Нажмите 'Проверить'.";
                }
                else
                {
                    StatusText = $"Семейств в очереди: {FamilyItems.Count}. Выберите семейства галочками.";
                }
                break;
            case AppState.Validating:
                StatusText = $"Проверка... {ProgressText}";
                break;
            case AppState.Completed:
                var passed = 0;
                var withViolations = 0;
                var errors = 0;
                // Counts are computed from the result view models: IsValid counts as passed, Error
                // status counts as an error, and anything else counts as violations.
                foreach (var item in ValidationResults)
                {
                    if (item.IsValid)
                        passed++;
                    else if (item.Result.Status == ValidationStatus.Error)
                        errors++;
                    else
                        withViolations++;
                }
                StatusText = $"Проверено: {ValidationResults.Count} | Валидных: {passed} | С нарушениями: {withViolations} | Ошибок: {errors}";
                break;
            // The Error state keeps whatever message was written just before it.
            case AppState.Error:
                break;
        }
    }

    #endregion

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling setter's property name, so the setters can call
    /// OnPropertyChanged() with no argument.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Detaches every item handler so the items no longer reference this view model, then disposes
    /// the async validation service if it implements IDisposable.
    /// </summary>
    public void Dispose()
    {
        // Отписка от событий
        foreach (var item in FamilyItems)
        {
            item.PropertyChanged -= OnFamilyItemPropertyChanged;
        }

        (_asyncValidationService as IDisposable)?.Dispose();
        // Logged last, after the item handlers are detached and the async validation service is
        // disposed.
        _logService?.Info("FamiliesInfo window closed, resources disposed");
    }
}
