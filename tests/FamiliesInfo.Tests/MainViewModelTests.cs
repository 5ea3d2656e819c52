/*
 * Exercises MainViewModel's family queue without a window. Files are dropped through
 * AddDroppedFile and RefreshAfterDrop. Commands, selection and the chosen MEP division are then
 * driven directly, and the status texts, counts and mismatch flags are read back. The Dropped
 * helper builds the shared starting queue of three families. The division test also checks that
 * the chosen division is written through the settings service.
 */
using System.IO;
using System.Linq;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using FamiliesInfo.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Очередь семейств главного окна — команды, которым не нужен WPF.</summary>
    public class MainViewModelTests : FamilyFixture
    {
        /// <summary>
        /// Writes three families, one of them with version 2023, and drops them plus an upper-cased
        /// copy of the first path. The queue is expected to hold three items, so a repeated path is
        /// matched without regard to case. RefreshAfterDrop runs once, after all the drops.
        /// </summary>
        private MainViewModel Dropped(out string[] files)
        {
            files = new[]
            {
                Write("Р1_ВЗР_Решетка вентиляционная_Арктос_2024.rfa", Families.AirTerminal().ToJsonString()),
                Write("Р1_ОБР_Насос_2023.rfa", Families.AirTerminal().Set("version", "2023").ToJsonString()),
                Write("Р1_АРТ_Кран.rfa", Families.AirTerminal().ToJsonString())
            };
            var viewModel = new MainViewModel(Services);
            foreach (var file in files.Concat(new[] { files[0].ToUpperInvariant() }))
                viewModel.AddDroppedFile(file);
            viewModel.RefreshAfterDrop();
            return viewModel;
        }

        [Fact]
        public void Drop_AddsFilesOnceAndIsReady()
        {
            var viewModel = Dropped(out var files);

            Assert.Equal(files, viewModel.FamilyItems.Select(i => i.FilePath));
            Assert.Equal(AppState.Ready, viewModel.CurrentState);
            // The texts count all three queued items, which start out selected.
            Assert.Equal("Выбрано 3 семейств. Нажмите 'Проверить'.", viewModel.StatusText);
            Assert.Equal("▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ (3)", viewModel.ValidateButtonText);
            // Only the 2023 family is marked because the version it is compared against is 2024,
            // as CurrentRevitVersionText also shows.
            Assert.Equal(new[] { "2024", "⚠ 2023", "2024" }, viewModel.FamilyItems.Select(i => i.VersionDisplayText));
            Assert.Equal("Revit 2024", viewModel.CurrentRevitVersionText);
        }

        [Fact]
        public void Selection_AllNoneInvertRemoveAndClear()
        {
            var viewModel = Dropped(out _);

            viewModel.DeselectAllCommand.Execute(null);
            // Captured as a tuple right after deselecting. With nothing selected, the button text
            // loses its count, the status asks the user to tick families, and Remove cannot run.
            var none = (viewModel.HasSelectedFamilies, viewModel.ValidateButtonText, viewModel.StatusText, viewModel.RemoveSelectedCommand.CanExecute(null));
            // Selecting item 1 and then inverting leaves items 0 and 2 selected, so Remove keeps
            // only the pump family.
            viewModel.FamilyItems[1].IsSelected = true;
            viewModel.InvertSelectionCommand.Execute(null);
            var inverted = viewModel.FamilyItems.Select(i => i.IsSelected).ToArray();
            viewModel.RemoveSelectedCommand.Execute(null);
            var remaining = viewModel.FamilyItems.Select(i => i.FileName).ToArray();
            // SelectAll over the single remaining item gives a count of 1 in the button text.
            viewModel.SelectAllCommand.Execute(null);
            var all = viewModel.ValidateButtonText;
            // Clear empties the queue and returns the state to Idle, after which ClearCommand can
            // no longer run.
            viewModel.ClearCommand.Execute(null);

            Assert.Equal((false, "▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ", "Семейств в очереди: 3. Выберите семейства галочками.", false), none);
            Assert.Equal(new[] { true, false, true }, inverted);
            Assert.Equal(new[] { "Р1_ОБР_Насос_2023.rfa" }, remaining);
            Assert.Equal("▶▶ ПРОВЕРИТЬ ВЫБРАННЫЕ (1)", all);
            Assert.Empty(viewModel.FamilyItems);
            Assert.Equal(AppState.Idle, viewModel.CurrentState);
            Assert.Equal("Готов к работе. Добавьте семейства для проверки.", viewModel.StatusText);
            Assert.False(viewModel.ClearCommand.CanExecute(null));
        }

        [Fact]
        public void Division_IsSavedAndMarksFamiliesOfOtherDivision()
        {
            var settings = Services.GetRequiredService<ISettingsService>();
            // Added before the view model is built so that RecentFolders picks it up.
            settings.AddRecentFolder(Folder);
            var viewModel = Dropped(out var files);
            var validated = viewModel.FamilyItems[0];
            var result = Services.GetRequiredService<IValidationService>().Validate(files[0]);
            // The category comes from a real validation of the first file. The other items get no
            // category, which is why item 1 shows no mismatch.
            validated.SetCategoryInfo(result.Family.Category, result.Family.CategoryName);

            // Setting SelectedDivision saves it through settings and recomputes the mismatches. An
            // air terminal expects the HVAC division, so choosing Plumbing flags it and switching
            // back to HVAC clears the flag.
            viewModel.SelectedDivision = viewModel.DivisionOptions.Single(d => d.Division == MepDivision.Plumbing);

            Assert.Equal(MepDivision.Plumbing, settings.Load().SelectedDivision);
            Assert.Equal(new[] { Folder }, viewModel.RecentFolders);
            Assert.True(viewModel.HasRecentFolders);
            Assert.True(validated.HasCategoryMismatch);
            // The tooltip puts the family category, the expected division and the chosen division
            // on separate lines.
            Assert.Equal("⚠ Категория семейства: Воздухораспределители\nОжидаемый раздел: ОВ - Вентиляция\nВыбранный раздел: ВК - Водоснабжение", validated.MismatchTooltip);
            Assert.False(viewModel.FamilyItems[1].HasCategoryMismatch);
            Assert.Equal(1, viewModel.MismatchedCount);

            viewModel.SelectedDivision = viewModel.DivisionOptions.Single(d => d.Division == MepDivision.HVAC);

            Assert.False(validated.HasCategoryMismatch);
            Assert.Equal(0, viewModel.MismatchedCount);
        }

        [Fact]
        public void SettingsWindowModel_CloseCommandRaisesCloseRequested()
        {
            var settingsViewModel = new MainViewModel(Services).SettingsViewModel;
            var closed = 0;
            // Counts raises of CloseRequested; one Execute is expected to raise it exactly once.
            settingsViewModel.CloseRequested += (_, _) => closed++;

            settingsViewModel.CloseCommand.Execute(null);

            Assert.Equal(1, closed);
        }
    }
}
