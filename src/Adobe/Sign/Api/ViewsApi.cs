/*
 * Asks the signing service for the URL of the user's agreement list page.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Views;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    public class ViewsApi : IViewsApi
    {
        public ViewUrl CreateAgreementAssetListUrl(AdobeSignApiConfig config, AgreementAssetListRequest agreementAssetListRequest)
        {
            return ApiClient.Send<ViewUrl>(config, "views/agreementAssetList", Method.POST, MimeTypes.APPLICATION_JSON, MimeTypes.APPLICATION_JSON, agreementAssetListRequest);
        }
    }
}
