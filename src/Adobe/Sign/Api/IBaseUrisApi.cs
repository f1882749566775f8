/*
 * Declares the base-URI discovery call, which returns a BaseUriInfo and, like the other API
 * interfaces, receives its settings as an AdobeSignApiConfig.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.BaseUris;

namespace Adobe.Sign.Api
{
    public interface IBaseUrisApi
    {
        /// <summary>
        ///     GET Base URI Discovery
        /// </summary>
        /// <param name="config"></param>
        /// <returns>BaseUriInfo</returns>
        BaseUriInfo GetBaseUris(AdobeSignApiConfig config);
    }
}
