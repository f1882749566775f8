/*
 * Sends one request to the signing service's REST API for the API classes of this namespace. The
 * address comes from the config, the headers from CommonUtil.getAdobeSignHeaders, and the
 * timeouts and retry count from ApiConfiguration. A request that gets no response is retried up to
 * MAX_RETRY_COUNT times; one that still gets none, or gets an HTTP error status, raises an
 * ApiException, which for an error status carries the parsed error body. A successful body is
 * converted by CommonUtil.Deserialize into the requested type.
 */
using System;
using System.Collections.Specialized;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    internal class ApiClient
    {
        public static T Send<T>(AdobeSignApiConfig config, string resource, Method method, string accept, string contentType, object body, Action<RestRequest> addParameters = null)
        {
            RestClient client = new RestClient(config.AdobeSignApiUrl);
            client.Timeout = ApiConfiguration.REST_CLIENT_TIMEOUT;
            client.ReadWriteTimeout = ApiConfiguration.REST_CLIENT_READ_WRITE_TIMEOUT;

            RestRequest request = new RestRequest(resource, method);
            NameValueCollection headers = CommonUtil.getAdobeSignHeaders(CommonUtil.SelectHeaderAccept(new[] { accept }), contentType, config);
            foreach (string name in headers.AllKeys)
            {
                // Headers without a value, such as the content type of a GET, are left out.
                if (headers[name] != null)
                {
                    request.AddHeader(name, headers[name]);
                }
            }
            if (body != null)
            {
                request.AddParameter(contentType, CommonUtil.Serialize(body), ParameterType.RequestBody);
            }
            if (addParameters != null)
            {
                addParameters(request);
            }

            IRestResponse response = client.Execute(request);
            for (int retry = 0; retry < ApiConfiguration.MAX_RETRY_COUNT && response.ResponseStatus != ResponseStatus.Completed; retry++)
            {
                response = client.Execute(request);
            }
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new ApiException(response.ResponseStatus, (int)response.StatusCode, string.Format("{0} {1} failed: {2}", method, resource, response.ErrorMessage));
            }
            if ((int)response.StatusCode >= 400)
            {
                throw new ApiException(response.ResponseStatus, (int)response.StatusCode, response);
            }
            return (T)CommonUtil.Deserialize(response, typeof(T));
        }
    }
}
