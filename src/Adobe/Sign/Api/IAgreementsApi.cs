/*
 * Declares the agreement calls made against the signing service: creating an agreement, listing
 * agreements that match an external ID, reading one agreement's details, and downloading its
 * combined document, form data or audit trail. Creation and lookup return typed response models,
 * while the three downloads return the raw content as memory streams.
 */
using Adobe.Sign.Api.Model.Agreements;
using System.IO;
using Adobe.Sign.Api.Configuration;

namespace Adobe.Sign.Api
{
    /// <summary>
    /// The interface keeps no connection state: each call is handed an AdobeSignApiConfig, so the
    /// caller supplies the settings for every request. The downloads hold their full content in
    /// memory. The two flags of the combined-document call choose whether supporting documents and
    /// the audit report are included.
    /// </summary>
    public interface IAgreementsApi
    {
        /// <summary>
        ///     POST Agreement Creation
        ///     Create Adobe Sign agreement
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementCreationInfo"></param>
        /// <returns>AgreementCreationResponse</returns>
        AgreementCreationResponse CreateAgreement(AdobeSignApiConfig config,
            AgreementCreationInfo agreementCreationInfo);

        /// <summary>
        ///     GET List Agreements
        ///     Across all Users
        /// </summary>
        /// <returns>UserAgreementsResponse</returns>
        UserAgreementsResponse GetAgreements(AdobeSignApiConfig config, string externalId);

        /// <summary>
        ///     GET Agreement Information
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementId"></param>
        /// <returns>AgreementInfoResponse</returns>
        AgreementInfoResponse GetAgreementInfo(AdobeSignApiConfig config, string agreementId);

        /// <summary>
        ///     GET Agreement Combined Documents
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementId"></param>
        /// <param name="attachSupportingDocuments"></param>
        /// <param name="auditReport"></param>
        /// <returns>MemoryStream</returns>
        MemoryStream GetAgreementCombinedDocument(AdobeSignApiConfig config, string agreementId,
            bool attachSupportingDocuments, bool auditReport);

        /// <summary>
        ///     GET Agreement Form Data
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementId"></param>
        /// <returns>MemoryStream</returns>
        MemoryStream GetAgreementFormData(AdobeSignApiConfig config, string agreementId);

        /// <summary>
        ///     GET Agreement Audit Trail
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementId"></param>
        /// <returns>Audit Trail</returns>
        MemoryStream GetAgreementAuditTrail(AdobeSignApiConfig config, string agreementId);
    }
}
