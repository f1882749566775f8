/*
 * Names the two kinds of library template: a whole document or a form field layer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Adobe.Sign.Api.Model.LibraryDocuments
{
    /// <summary>
    /// Written by name through StringEnumConverter, for example FORM_FIELD_LAYER rather than 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LibraryTemplateTypes
    {
        /// <summary>
        ///     Type: Enum
        ///     Description: Document
        /// </summary>
        DOCUMENT,

        /// <summary>
        ///     Type: Enum
        ///     Description: Form field layer
        /// </summary>
        FORM_FIELD_LAYER,
    }
}
