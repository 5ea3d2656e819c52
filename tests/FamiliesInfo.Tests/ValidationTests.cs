using System.Linq;
using FamiliesInfo.Core.Models;
using Xunit;

namespace FamiliesInfo.Tests
{
    public class ValidationTests : FamilyFixture
    {
        [Fact]
        public void Probe()
        {
            var result = Validate("Р1_ВЗР_Решетка вентиляционная_Арктос.rfa", """
                { "category": "OST_DuctTerminal", "categoryName": "Воздухораспределители" }
                """);
            System.Console.WriteLine(result.Status + " " + result.ErrorMessage);
            foreach (var v in result.Violations.Concat(result.Warnings)) System.Console.WriteLine(v);
            Assert.True(System.IO.Directory.Exists(SettingsFolder));
        }
    }
}
