/*
 * Reads enum values from JSON without failing on unknown or differently cased input. A string
 * token is matched case-insensitively against the enum's member names, and an integer token
 * against its defined values. Anything else, or anything unmatched, falls back to a member named
 * OTHER in any case, or else the first declared member. For nullable enum targets it falls back to
 * null instead. Writing is left to the base string enum converter.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Adobe.Sign.Utils
{
    class AdobeSignGenericEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool isNullable = IsNullableType(objectType);
            // Nullable targets are unwrapped so names and values come from the inner enum, for
            // example Status? is read using the members of Status.
            Type enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
            var names = Enum.GetNames(enumType);

            if (reader.TokenType == JsonToken.String)
            {
                var enumText = reader.Value.ToString();
                if (!String.IsNullOrEmpty(enumText))
                {
                    var match = names.Where(n => String.Equals(n, enumText, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (match != null)
                        return Enum.Parse(enumType, match);
                }
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                int enumVal = Convert.ToInt32(reader.Value);
                int[] vals = (int[])Enum.GetValues(enumType);
                if (vals.Contains(enumVal))
                    return Enum.Parse(enumType, enumVal.ToString());
            }

            if (!isNullable)
            {
                var match = names.Where(n => String.Equals(n, "OTHER", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (match == null)//if there is no other type the use the first listed
                    match = names.First();
                return Enum.Parse(enumType, match);
            }
            return null;
        }

        private bool IsNullableType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

    }
}
