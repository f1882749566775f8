/*
 * Holds per-client connection settings: the base address, an optional acting user email, the
 * access token and the client id. CommonUtil.getAdobeSignHeaders reads these to build request
 * headers. When the base address is unset, it falls back to a shared default. The full service
 * address is always derived from the base by appending the fixed resource sub-path.
 */
namespace Adobe.Sign.Api.Configuration
{
    /// <summary>
    ///  API Configuration Object that stores and provides configuration information about the Adobe Sign v5 API's and client.
    ///  This class should contain all and be the single source of truth for all configurable values used so that it can
    ///  easily  be injected into any client or wherever.
    /// </summary>

    public class AdobeSignApiConfig
    {

        /// <summary>
        /// Null means unset, and only then does the getter substitute the default.
        /// </summary>
        private string adobeSignApiBaseUrl;
        
        public  string AdobeSignApiBaseUrl
        {
            // An empty string is not null, so setting one gives an empty base, and AdobeSignApiUrl
            // becomes just the sub-path /api/rest/v5.
            get { return adobeSignApiBaseUrl != null ? adobeSignApiBaseUrl : ApiConfiguration.DEFAULT_ADOBE_SIGN_API_URL; }
            set { this.adobeSignApiBaseUrl = value; }
        }

        /// <summary>
        /// When set, it is sent as x-api-user with the email: prefix; when null, that header is
        /// left out.
        /// </summary>
        public string UserEmail { get; set; }
        
        /// <summary>
        /// The fully qualified Url of the service.
        /// </summary>
        public string AdobeSignApiUrl
        {
            get { 
                // Computed on every read, so changing the base changes this value at once. A base
                // B gives B followed directly by /api/rest/v5 with no separator check, so a
                // trailing slash on B produces two slashes.
                return AdobeSignApiBaseUrl + ApiConfiguration.DEFAULT_RESOURCE_SUB_PATH; 
            }
        }
    
                /// <summary>
                /// OAuth 2.0 Access Token supplied in all API calls.
                /// Unless the specific API is documented to allow unauthenticated 
                /// access, this property must be set to a valid token.
                /// </summary>
                public string AdobeSignToken { get; set; }
       
                /// <summary>
                /// Every API call is expected to have a unique client identifier 
                /// (CLIENT_ID), which is sent with every API call made 
                /// through the REST interface.  
                ///
                /// As such, this property MUST be set.
                /// </summary>
                public string XApiClientId { get; set; }
    }  /**** End of AdobeSignApiConfig Class ****/
}
