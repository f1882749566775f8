/*
 * Declares the call that asks the service for a URL to the agreement list page, described by an
 * AgreementAssetListRequest and returned as a ViewUrl.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Views;

namespace Adobe.Sign.Api
{
    public interface IViewsApi
    {
        /// <summary>
        ///     POST Redirect URL for My Agreements Page
        ///     Create Redirect URL for My Agreements Page
        /// </summary>
        /// <param name="config"></param>
        /// <param name="agreementAssetListRequest"></param>
        /// <returns>ViewUrl</returns>
        ViewUrl CreateAgreementAssetListUrl(AdobeSignApiConfig config, AgreementAssetListRequest agreementAssetListRequest);
    }
}
