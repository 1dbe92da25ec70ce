/*
 * Reads ComponentType from JSON whether the server sends a number or a member name. Anything
 * unrecognized maps to ComponentType.Unknown instead of throwing. Writing always emits the numeric
 * value.
 */
using System;
using MelvaRa.Web.Dto.Enums;
using Newtonsoft.Json;

namespace MelvaRa.Web
{
    /// <summary>Конвертер для перечисления <see cref="ComponentType"/>, для случаев если с сервера вернуть число</summary>
    public class SafeComponentTypeConverter : JsonConverter<ComponentType>
    {
        /// <inheritdoc />
        public override ComponentType ReadJson(JsonReader reader, Type objectType, ComponentType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    var index = Convert.ToInt32(reader.Value);
                    // A number with no matching member, e.g. 99, or a negative number falls back
                    // to Unknown.
                    if (!Enum.IsDefined(typeof(ComponentType), index) || index < 0)
                        return ComponentType.Unknown;
                    return (ComponentType)index;
                case JsonToken.String:
                    // Names match case-insensitively, and an unknown name gives Unknown.
                    return Enum.TryParse((string)reader.Value, true, out ComponentType type) ? type : ComponentType.Unknown;
                default:
                    // Null, objects and other token types also give Unknown.
                    return ComponentType.Unknown;
            }
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, ComponentType value, JsonSerializer serializer)
        {
            writer.WriteValue((int)value);
        }
    }
}
