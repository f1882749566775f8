/*
 * Enumerates the part a user plays in an agreement. The roles are sender; the direct participant
 * roles (signer, approver, acceptor, form filler and certified recipient); a delegated counterpart
 * for each of those five; and the looser CC, delegate, share and other roles. It lives with the
 * agreement models and is converted to and from JSON in the same way as UserAgreementStatusType.
 */
using Adobe.Sign.Utils;
using Newtonsoft.Json;

namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// The converter attribute replaces Json.NET's default of writing enums as integers. Both this
    /// enum and UserAgreementStatusType use it, so a change to that converter affects both. No
    /// member has an explicit value, so each number is its position, from SENDER = 0 to OTHER = 14.
    /// </summary>
    [JsonConverter(typeof(AdobeSignGenericEnumConverter))]
    public enum UserRolesType
    {
        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender rights
        /// </summary>
        SENDER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender signer rights
        /// </summary>
        SIGNER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender approvers rights
        /// </summary>
        APPROVER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender acceptor rights
        /// </summary>
        ACCEPTOR,

        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender form filler rights
        /// </summary>
        FORM_FILLER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a certified recipient
        /// </summary>
        CERTIFIED_RECIPIENT,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a delegated signer
        /// </summary>
        DELEGATE_TO_SIGNER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a delegated approver
        /// </summary>
        DELEGATE_TO_APPROVER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a delegated acceptor
        /// </summary>
        DELEGATE_TO_ACCEPTOR,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a delegated form filler
        /// </summary>
        DELEGATE_TO_FORM_FILLER,

        /// <summary>
        ///     Type: Enum
        ///     Description: User is a delegated certified recipient
        /// </summary>
        DELEGATE_TO_CERTIFIED_RECIPIENT,

        /// <summary>
        ///     Type: Enum
        ///     Description: Indicates a CC recipient - in a sequentially ordered event, the CC will get notifications at the specified
        ///     point in the sequence, but interactions will not advance the sequence
        /// </summary>
        CC,

        /// <summary>
        ///     Type: Enum
        ///     Description: User has sender right to sign, approve, accept fill on behalf of someone
        /// </summary>
        DELEGATE,

        /// <summary>
        ///     Type: Enum
        ///     Description: This is a pure shared agreement, the recipient will not be notified at any stage of the process unless
        ///     signed
        /// </summary>
        SHARE,

        /// <summary>
        ///     Type: Enum
        ///     Description: Indicates signer was not a member of account at agreement creation with autoCreateSenderUser=true
        /// </summary>
        OTHER
    }
}
