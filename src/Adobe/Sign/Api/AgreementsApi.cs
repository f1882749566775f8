/*
 * Calls the signing service's agreement resources: creation, lookup by external id, details, and
 * the downloads of the combined document, the form data and the audit trail, which come back as
 * memory streams holding the whole content.
 */
using System.IO;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    /// <summary>
    /// Every method builds one request and passes it to ApiClient.Send. A call that still gets no
    /// response after the retries, or that gets an HTTP status of 400 or more, therefore ends in an
    /// ApiException, not a null result.
    /// </summary>
    public class AgreementsApi : IAgreementsApi
    {
        public AgreementCreationResponse CreateAgreement(AdobeSignApiConfig config, AgreementCreationInfo agreementCreationInfo)
        {
            return ApiClient.Send<AgreementCreationResponse>(config, "agreements", Method.POST, MimeTypes.APPLICATION_JSON, MimeTypes.APPLICATION_JSON, agreementCreationInfo);
        }

        public UserAgreementsResponse GetAgreements(AdobeSignApiConfig config, string externalId)
        {
            // With a null content type and body, ApiClient adds no request body, and the external
            // id goes out as the externalId query parameter.
            return ApiClient.Send<UserAgreementsResponse>(config, "agreements", Method.GET, MimeTypes.APPLICATION_JSON, null, null,
                request => request.AddQueryParameter("externalId", externalId));
        }

        public AgreementInfoResponse GetAgreementInfo(AdobeSignApiConfig config, string agreementId)
        {
            // AddUrlSegment replaces the {agreementId} placeholder in the resource, so an id of
            // abc requests agreements/abc.
            return ApiClient.Send<AgreementInfoResponse>(config, "agreements/{agreementId}", Method.GET, MimeTypes.APPLICATION_JSON, null, null,
                request => request.AddUrlSegment("agreementId", agreementId));
        }

        public MemoryStream GetAgreementCombinedDocument(AdobeSignApiConfig config, string agreementId, bool attachSupportingDocuments, bool auditReport)
        {
            // Send is asked for a Stream and the result is cast to MemoryStream, so any other
            // Stream type coming back from deserialization throws InvalidCastException here.
            return (MemoryStream)ApiClient.Send<Stream>(config, "agreements/{agreementId}/combinedDocument", Method.GET, MimeTypes.APPLICATION_PDF, null, null,
                request =>
                {
                    request.AddUrlSegment("agreementId", agreementId);
                    // bool.ToString gives True or False, and ToLower makes the query carry
                    // lowercase values, e.g. auditReport=false.
                    request.AddQueryParameter("attachSupportingDocuments", attachSupportingDocuments.ToString().ToLower());
                    request.AddQueryParameter("auditReport", auditReport.ToString().ToLower());
                });
        }

        public MemoryStream GetAgreementFormData(AdobeSignApiConfig config, string agreementId)
        {
            // The same cast is used as for the combined document; only the Accept type differs,
            // asking for CSV instead of PDF.
            return (MemoryStream)ApiClient.Send<Stream>(config, "agreements/{agreementId}/formData", Method.GET, MimeTypes.APPLICATION_TEXT_CSV, null, null,
                request => request.AddUrlSegment("agreementId", agreementId));
        }

        public MemoryStream GetAgreementAuditTrail(AdobeSignApiConfig config, string agreementId)
        {
            return (MemoryStream)ApiClient.Send<Stream>(config, "agreements/{agreementId}/auditTrail", Method.GET, MimeTypes.APPLICATION_PDF, null, null,
                request => request.AddUrlSegment("agreementId", agreementId));
        }
    }
}
