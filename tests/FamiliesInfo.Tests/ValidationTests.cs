/*
 * Runs IValidationService over families written by the fixture and checks the result status, the
 * rule ids and the family data read back. Besides plain pass and fail, it covers unreadable and
 * missing files, a different Revit version, and which validators run for each selected division
 * and category. It also covers switches in settings and in validation-rules.json, and a validator
 * that throws.
 */
using System.IO;
using System.Linq;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Проверка семейств через контейнер команды: статусы, раздел, категория, настройки, правила.</summary>
    public class ValidationTests : FamilyFixture
    {
        [Fact]
        public void Validate_ConformingFamilyIsValid_AndBrokenOneIsInvalid()
        {
            var valid = Validate(Families.AirTerminal());
            // A file name without the naming prefixes, an extra shared ADSK_ parameter and a
            // missing View3D together give the six violations below.
            var invalid = Validate("Решетка.rfa", Families.AirTerminal()
                .AddParameter("""{ "name": "ADSK_Наименование", "shared": true }""")
                .RemoveElements("View3D"));

            Assert.Equal(ValidationStatus.Valid, valid.Status);
            Assert.Empty(Ids(valid));
            Assert.Equal("Воздухораспределители", valid.Family.CategoryName);
            Assert.Equal(ValidationStatus.Invalid, invalid.Status);
            Assert.Equal(new[] { "F01", "F06", "G03", "G04", "P01", "P07" }, Ids(invalid));
        }

        [Fact]
        public void Validate_UnreadableOrMissingFile_IsError()
        {
            var binary = Path.Combine(Folder, Families.AirTerminalFile);
            // A short binary stub replaces the family content, so the file exists but cannot be
            // read as a family.
            File.WriteAllBytes(binary, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0 });
            var service = Services.GetRequiredService<IValidationService>();

            var unreadable = service.Validate(binary);
            var missing = service.Validate(Path.Combine(Folder, "Нет.rfa"));

            Assert.Equal(ValidationStatus.Error, unreadable.Status);
            // Unreadable content gives Error with a fixed message; a missing path also gives Error
            // instead of an exception.
            Assert.Equal("Не удалось открыть семейство. Проверьте путь и формат файла.", unreadable.ErrorMessage);
            Assert.Equal(ValidationStatus.Error, missing.Status);
        }

        [Fact]
        public void Validate_OtherRevitVersion_WarnsOnly()
        {
            // Version 2023 against the current 2024 only warns, with VERSION_MISMATCH as the sole
            // id, and the family keeps its own version.
            var result = Validate("Р1_ВЗР_Решетка вентиляционная_Арктос_2023.rfa", Families.AirTerminal().Set("version", "2023"));

            Assert.Equal(ValidationStatus.ValidWithWarnings, result.Status);
            Assert.Equal(new[] { "VERSION_MISMATCH" }, Ids(result));
            Assert.Equal("2023", result.Family.RevitVersion);
        }

        [Fact]
        public void Validate_RunsGeneralValidatorsAndThoseOfSelectedDivisionAndCategory()
        {
            var family = Families.AirTerminal().RemoveParameter("GP_Масса").RemoveParameter("Коэффициент потерь");
            // The renamed type and the two removed parameters lead to rules that depend on the
            // division. HVAC reports C07, G12, HC03 and HP02; Plumbing drops C07 and HP02;
            // LowCurrent keeps only G12.
            family["types"]![0]!["name"] = "Тип 1";

            var hvac = Ids(Validate(family));
            SelectDivision(MepDivision.Plumbing);
            var plumbing = Ids(Validate(family));
            SelectDivision(MepDivision.LowCurrent);
            var lowCurrent = Ids(Validate(family));
            // Back to HVAC with the mechanical-equipment category: HP02 is still reported but C07
            // is not, so C07 also depends on the category.
            SelectDivision(MepDivision.HVAC);
            var equipment = Ids(Validate("Р1_ОБР_Решетка вентиляционная_Арктос_2024.rfa", family.Set("category", "OST_MechanicalEquipment")));

            Assert.Equal(new[] { "C07", "G12", "HC03", "HP02" }, hvac);
            Assert.Equal(new[] { "G12", "HC03" }, plumbing);
            Assert.Equal(new[] { "G12" }, lowCurrent);
            Assert.Contains("HP02", equipment);
            Assert.DoesNotContain("C07", equipment);
        }

        [Fact]
        public void Validate_SkipsValidatorsAndRulesSwitchedOffInSettings()
        {
            var family = Families.AirTerminal().RemoveElements("View3D");
            family["types"]![0]!["name"] = "Тип 1";
            var settingsService = Services.GetRequiredService<ISettingsService>();
            var settings = settingsService.Load();
            settings.EnabledValidators["Общие требования"] = false;
            // Switching off the "Общие требования" validator and rule G04 removes every violation
            // that the renamed type and missing View3D would cause, leaving Valid.
            settings.EnabledRules["G04"] = false;
            settingsService.Save(settings);

            var result = Validate(family);

            Assert.Equal(ValidationStatus.Valid, result.Status);
        }

        [Fact]
        public void Validate_SkipsRulesInactiveInValidationRulesFile()
        {
            var rulesService = new ValidationRulesService();
            var config = rulesService.LoadRules();
            // With F01 inactive in the rules file, the name "Решетка_2024.rfa" yields only F02 and
            // F06.
            config.FileLimitRules.Single(r => r.Id == "F01").IsActive = false;
            rulesService.SaveRules(config);

            var result = Validate("Решетка_2024.rfa", Families.AirTerminal());

            Assert.Equal(new[] { "F02", "F06" }, Ids(result));
        }

        [Fact]
        public void Validate_ValidatorThatThrows_GivesInternalWarningAndGoesOn()
        {
            // A nested Family element with a null name makes the nested-families validator throw.
            // The service turns that into a single INTERNAL warning named after the validator and
            // still returns ValidWithWarnings.
            var result = Validate(Families.AirTerminal().AddElement("""{ "class": "Family", "name": null }"""));

            Assert.Equal(ValidationStatus.ValidWithWarnings, result.Status);
            var internalWarning = Assert.Single(result.Warnings);
            Assert.Equal("INTERNAL", internalWarning.RuleId);
            Assert.Equal("Ошибка валидатора Вложенные семейства", internalWarning.RuleName);
        }
    }
}
