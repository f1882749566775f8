/*
 * Declares a WCF web operation that updates one agreement's status, looked up by its external ID,
 * and returns that agreement serialized as JSON.
 */
using Adobe.Sign.Api.Model.Agreements;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Adobe.SharePoint.WCF
{
    /// <summary>
    /// The ID sits inside the path, as in UpdateAgreementStatusUsingExternalId(abc). Because the
    /// body style is wrapped, the JSON result is nested inside an outer object.
    /// </summary>
    [ServiceContract]
    public interface IUpdateAgreementUsingExternalId
    {
        /// <summary>
        ///     Updates an agreement status given an external Id.
        /// </summary>
        /// <param name="externalId"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "UpdateAgreementStatusUsingExternalId({externalId})")]
        AgreementInfo UpdateAgreementStatusUsingExternalId(string externalId);
    }
}
