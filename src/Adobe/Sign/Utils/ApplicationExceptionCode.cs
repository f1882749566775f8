/*
 * Enumerates input and access errors, kept apart from AdobeSignErrorCodes. They cover a bad
 * recipient email or name, missing, multiple or unsupported document and list-item selections, a
 * bad document size, a faulty data mapping, missing permission, an unrecognized list or item ID,
 * an overlong folder URL and a null server-relative document URL.
 */
namespace Adobe.Sign.Utils
{
    /// <summary>
    /// No member has an explicit value, so each code's number is its position, from
    /// INVALID_USER_EMAIL = 0 to INVALID_SERVER_RELATIVE_DOC_URL = 12. New codes belong at the end
    /// if these numbers are ever stored or compared.
    /// </summary>
    public enum ApplicationExceptionCode
    {
        /// <summary>
        ///     recipient email is invalid
        /// </summary>
        INVALID_USER_EMAIL,

        /// <summary>
        ///     recipient name is invalid
        /// </summary>
        INVALID_USER_NAME,

        /// <summary>
        ///     no document is selected to send
        /// </summary>
        NO_DOCUMENT_SELECTED,

        /// <summary>
        ///     no list item is selected to add to large templates
        /// </summary>
        NO_LIST_ITEM_SELECTED,

        /// <summary>
        ///     an invalid file type is selected
        /// </summary>
        INVALID_DOCUMENT_SELECTED,

        /// <summary>
        ///     an invalid file size is selected
        /// </summary>
        INVALID_DOCUMENT_SIZE,

        /// <summary>
        ///     multiple list items are selected to add to large templates
        /// </summary>
        UNSUPPORTED_MUTIPLE_LIST_ITEMS,

        /// <summary>
        ///     multiple documents are selected to add to agreement
        /// </summary>
        UNSUPPORTED_MUTIPLE_DOCUMENT_SEND,

        /// <summary>
        ///     some entries in the Data Mapping don't seem to be correct
        /// </summary>
        INVALID_DATA_MAPPING,

        /// <summary>
        ///     the user doesn't have permission to access
        /// </summary>
        INSUFFICIENT_PERMISSION,

        /// <summary>
        ///     We can't recognize the item requested
        ///     Exmple: of thrown scenario invalid List ID,
        /// </summary>
        INVALID_LIST_OR_ITEM_ID,

        /// <summary>
        ///     folder path url is longer than 260 characters
        /// </summary>
        FOLDER_URL_LENGTH_LIMIT_EXCEEDED,

        /// <summary>
        ///     SharePoint Relative Doc url is null
        /// </summary>
        INVALID_SERVER_RELATIVE_DOC_URL,
    }
}
