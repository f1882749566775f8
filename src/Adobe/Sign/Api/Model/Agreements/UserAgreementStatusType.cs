/*
 * Lists the agreement states a user can see. They run from drafts through the waiting, out-for and
 * completed stages to hidden, unknown and partial states.
 */
using Adobe.Sign.Utils;
using Newtonsoft.Json;

namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// AdobeSignGenericEnumConverter, rather than Json.NET's default integer form, reads and writes
    /// these values, so that converter decides how they appear in JSON. The numbers are implicit:
    /// DRAFT is 0, SIGNED is 3 and IN_REVIEW is 33, so inserting a member shifts every later one.
    /// </summary>
    [JsonConverter(typeof(AdobeSignGenericEnumConverter))]
    public enum UserAgreementStatusType
    {
        /// <summary>
        ///     Type: Enum
        ///     Description: Agreement is in draft stage
        /// </summary>
        DRAFT,

        /// <summary>
        ///     Type: Enum
        ///     Description: Agreement in draft-sent stage
        /// </summary>
        DRAFT_SENT,

        /// <summary>
        ///     Type: Enum
        ///     Description: Agreement expired
        /// </summary>
        EXPIRED,

        /// <summary>
        ///     Type: Enum
        ///     Description: Agreement signed
        /// </summary>
        SIGNED,

        WAITING_FOR_MY_APPROVAL,
        OTHER,
        ARCHIVED,
        OUT_FOR_SIGNATURE,
        APPROVED,
        WAITING_FOR_MY_DELEGATION,
        WAITING_FOR_MY_SIGNATURE,
        WAITING_FOR_AUTHORING,
        WIDGET,
        OUT_FOR_APPROVAL,
        RECALLED,
        FORM,
        WAITING_FOR_MY_ACKNOWLEDGEMENT,
        WAITING_FOR_MY_ACCEPTANCE,
        WAITING_FOR_MY_FORM_FILLING,
        OUT_FOR_ACKNOWLEDGEMENT,
        OUT_FOR_ACCEPTANCE,
        OUT_FOR_FORM_FILLING,
        ACKNOWLEDGED,
        ACCEPTED,
        FORM_FILLED,
        WAITING_FOR_FAXIN,
        OUT_FOR_DELIVERY,
        DELIVERED,
        HIDDEN,
        NOT_YET_VISIBLE,
        UNKNOWN,
        PARTIAL,
        WAITING_FOR_MY_REVIEW,
        IN_REVIEW,
    }
}
