using System.Linq;
using FamilyTools.Core.Models;
using Xunit;

namespace FamilyTools.Tests
{
    public class ParameterToolsTests : FamilyFixture
    {
        [Fact]
        public void RemoveAdskParameters_RemovesThemFromFamilyAndTypes()
        {
            var document = Open("""
                { "parameters": [
                    { "name": "ADSK_Наименование", "shared": true },
                    { "name": "ADSK_Масса", "shared": true, "storageType": "Double" },
                    { "name": "GP_Наименование", "shared": true } ],
                  "types": [ { "name": "По умолчанию", "values": { "ADSK_Наименование": "Клапан", "GP_Наименование": "Клапан" } } ] }
                """);

            var result = Run(document, "Удалить ADSK-параметры");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            Assert.Equal(new[] { "ADSK_Наименование", "ADSK_Масса" }, result.Details);
            Assert.Equal(new[] { "GP_Наименование" }, document.FamilyManager.Parameters.Select(p => p.Definition.Name));
            Assert.False(document.FamilyManager.CurrentType.HasValue(document.FamilyManager.get_Parameter("GP_Наименование")) == false);
        }
    }
}
