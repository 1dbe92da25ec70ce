namespace MelvaRa.Tests
{
    using System;
    using MelvaRa.Web.Dto;
    using MelvaRa.Web.Dto.Enums;
    using Newtonsoft.Json;
    using Xunit;

    /// <summary>Component types read through SafeComponentTypeConverter</summary>
    public class ComponentDtoTests
    {
        [Theory]
        [InlineData("2", ComponentType.Data)]
        [InlineData("\"dwgbase\"", ComponentType.DwgBase)]
        [InlineData("99", ComponentType.Unknown)]
        [InlineData("\"Core\"", ComponentType.Unknown)]
        public void ComponentType_IsReadSafely(string json, ComponentType expected)
        {
            var dto = JsonConvert.DeserializeObject<ComponentDto>($"{{\"ComponentType\":{json},\"Version\":\"1.2.3\"}}");

            Assert.Equal(expected, dto.ComponentType);
            Assert.Equal(new Version(1, 2, 3), dto.Version);
        }
    }
}
