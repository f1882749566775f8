/*
 * Gives the three scopes a library document's permissions can be shared with: the requesting user,
 * that user's group, or the whole account.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Adobe.Sign.Api.Model.LibraryDocuments
{
    /// <summary>
    /// StringEnumConverter writes the member name, such as ACCOUNT instead of 2, so renaming a
    /// member changes the JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LibrarySharingMode
    {
        /// <summary>
        ///     Type: Enum
        ///     Description: Permissions are applied only to the user submitting the REST API request.
        /// </summary>
        USER,

        /// <summary>
        ///     Type: Enum
        ///     Description: Permissions are applied only to the group of the user submitting the REST API request.
        /// </summary>
        GROUP,

        /// <summary>
        ///     Type: Enum
        ///     Description: Permissions are applied to all users of the account of the user submitting the REST API request.
        /// </summary>
        ACCOUNT
    }
}
