/*
 * Lists the kinds of failure tied to the signing service, from bad users and access tokens to
 * missing agreements and oversized files.
 */
using Microsoft.SharePoint;

namespace Adobe.Sign.Utils
{
    /// <summary>
    ///     Adobe Sign error codes
    /// </summary>
    public enum AdobeSignErrorCodes
    {
        /// <summary>
        /// The numbering is implicit, running from 0 here to 14 at LARGE_FILE_SIZE.
        /// </summary>
        INVALID_USER,
        INVALID_ACCESS_TOKEN,
        USER_ALREADY_EXISTS,
        ACCOUNT_LIMIT_EXCEEDED,
        INVALID_EMAIL,
        PERMISSION_DENIED,
        INVALID_AGREEMENT_ID,
        EMPTY_EXTERNALID_PARAMETER,
        SERVICE_UNAVAILABLE,
        AGREEMENT_DELETED,
        NO_FORM_DATA,
        AGREEMENT_REMOVED,
        AGREEMENT_NOT_AVAILABLE,
        AGREEMENT_NOT_EXPOSED,
        LARGE_FILE_SIZE,
    }
}
