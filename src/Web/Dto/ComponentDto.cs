/*
 * Holds one component's type and version as received from the update service. The type is read
 * through SafeComponentTypeConverter, so unrecognized values become Unknown instead of failing
 * deserialization.
 */
using System;
using MelvaRa.Web.Dto.Enums;
using Newtonsoft.Json;

namespace MelvaRa.Web.Dto
{
    /// <summary>Информация о компоненте</summary>
    public class ComponentDto
    {
        /// <summary>Тип компонента</summary>
        [JsonConverter(typeof(SafeComponentTypeConverter))]
        public ComponentType ComponentType { get; set; }

        /// <summary>Версия компонента</summary>
        public Version Version { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{ComponentType}: {Version}";
        }
    }
}
