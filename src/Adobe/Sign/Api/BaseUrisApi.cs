/*
 * Looks up the account's API access point on the signing service.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.BaseUris;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    public class BaseUrisApi : IBaseUrisApi
    {
        public BaseUriInfo GetBaseUris(AdobeSignApiConfig config)
        {
            return ApiClient.Send<BaseUriInfo>(config, "base_uris", Method.GET, MimeTypes.APPLICATION_JSON, null, null);
        }
    }
}
