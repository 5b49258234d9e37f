/*
 * Json.NET converter that lets DateTime values travel as integer millisecond counts. Integer
 * tokens are read through the FromMilliseconds extension, and values that serialize to a JSON date
 * are written through TotalMilliseconds.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalleTro.Library.Extensions;

namespace JalleTro.Library.Converters
{
    public class DateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType.Equals(JsonToken.Integer))
            {
                return Convert.ToDouble(reader.Value).FromMilliseconds();
            }

            // Non-integer tokens, such as date strings, fall back to the serializer's normal
            // handling for the target type.
            return serializer.Deserialize(reader, objectType); // all other properties
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            
            // Converting to a JToken first means only values Json.NET represents as dates take the
            // millisecond path; anything else is written unchanged.
            var token = JToken.FromObject(value);
            if (token.Type == JTokenType.Date)
            {
                writer.WriteValue(((DateTime)value).TotalMilliseconds());
            }
            else
            {
                token.WriteTo(writer);
            }
        }
        
    }
}
