/*
 * Defines the exception raised for failed service calls, plus helpers that build request headers
 * and convert JSON bodies to and from objects. The header builder reads the token, client id and
 * optional user email from the config it is given. Deserialize picks a conversion by the requested
 * type and otherwise uses Json.NET, wrapping any parse failure in an ApiException with code 500.
 * The ApiException constructor that takes a full response calls Deserialize to parse the error
 * body, so the two classes depend on each other.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using RestSharp;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Model;

namespace Adobe.Sign.Api.Utils
{
    /// <summary>
    /// Carries the HTTP code and, when built from a completed response, the parsed error body; the
    /// parameterless constructor leaves HttpCode at zero.
    /// </summary>
    [Serializable]
    public class ApiException : Exception
    {
        public int HttpCode { get; set; }
        public ResponseStatus ResposeStatus { get; private set; }
        public ApiErrorRespose ResponseBody { get; private set; }

        public ApiException()
        {
        }

        public ApiException(int httpCode, string message) : base(message)
        {
            this.HttpCode = httpCode;
        }

        /// <summary>
        /// The message is logged only when it is non-empty, so a null or blank message raises the
        /// exception without any log entry.
        /// </summary>
        public ApiException(ResponseStatus responseStatus, int httpCode, string message) : base(message)
        {
            this.ResposeStatus = responseStatus;
            this.HttpCode = httpCode;
            if (!string.IsNullOrEmpty(message))
                Adobe.Sign.Logging.AdobeSignDiagnosticsService.LogError(string.Format("Adobe Sign: {0}",message));
        }

        /// <summary>
        /// The raw response content becomes the exception message before the body is parsed.
        /// </summary>
        public ApiException(ResponseStatus responseStatus, int httpCode, IRestResponse response) : base(response.Content)
        {
            this.ResposeStatus = responseStatus;
            this.HttpCode = httpCode;
            // The body is parsed and logged only when the transport status is Completed, meaning a
            // response arrived; for any other status, and for an empty body, ResponseBody stays
            // null. If the body is not valid JSON, Deserialize throws a new ApiException from
            // inside this constructor.
            if (ResponseStatus.Completed.Equals(responseStatus))
            {
                ResponseBody = (ApiErrorRespose)CommonUtil.Deserialize(response, typeof(ApiErrorRespose));
                if (ResponseBody != null)
                    Adobe.Sign.Logging.AdobeSignDiagnosticsService.LogError(ResponseBody.ToString());
            }
        }

        /// <summary>
        /// Demands serialization-formatter permission from callers and then delegates to the base.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
	internal class CommonUtil 
	{
        private static readonly string CONTENT_TYPE = "Content-Type";
        private static readonly string ACCEPT = "Accept";
        private static readonly string ACCESS_TOKEN = "Access-Token";
        private static readonly string X_API_USER = "x-api-user";
        private static readonly string X_API_CLIENT_ID = "x-api-client-id";
       
        /// <summary>
        /// Builds the headers for one request; Content-Type, Accept, Access-Token and
        /// x-api-client-id are always added, even when their values are null.
        /// </summary>
        public static NameValueCollection getAdobeSignHeaders(string accepts, string contentType, AdobeSignApiConfig config)
		{
			NameValueCollection headers = new System.Collections.Specialized.NameValueCollection();
			headers.Add(CONTENT_TYPE, contentType);
			headers.Add(ACCEPT, accepts);
			headers.Add(ACCESS_TOKEN, config.AdobeSignToken);
			headers.Add(X_API_CLIENT_ID, config.XApiClientId);
			// The user header is added only when an email is set, with the prefix email:, so a
			// UserEmail value X gives the header value email:X.
			if (config.UserEmail != null)
			{
				headers.Add(X_API_USER, "email:" + config.UserEmail);
			}
			return headers;
		}

        /// <summary>
        /// Chooses the conversion by the requested type: object returns the raw text, Stream wraps
        /// the raw bytes, DateTime is parsed from the text, String and Nullable types go through
        /// Convert.ChangeType, and every other type is parsed as JSON.
        /// </summary>
        public static object Deserialize(IRestResponse response, Type type)
        {
            byte[] responseData = response.RawBytes;
            String responseText = response.Content;
            if (type == typeof(object)) // return an object
            {
                return responseText;
            }
            else if (type == typeof(Stream))
            {
                return new MemoryStream(responseData);
            }
            else if (type.FullName.StartsWith("System.DateTime"))
            {
                return DateTime.Parse(responseText, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            else if (type == typeof(String) || type.Name.StartsWith("System.Nullable"))
            {
                return Convert.ChangeType(responseText, type);
            }

            // A body that is an empty JSON array is parsed as an empty object, so a class type
            // comes back as an instance with default members.
            if (String.Equals(responseText, "[]"))
            {
                return JsonConvert.DeserializeObject("{}", type);
            }
            // Any Json.NET failure is rethrown as ApiException with code 500 and the parser's
            // message; the original exception is not kept as the inner exception.
            try
            {
                return JsonConvert.DeserializeObject(responseText, type);
            }
            catch (Exception ex)
            {
                throw new ApiException(500, ex.Message);
            }
        }
        /// <summary>
        /// Returns null for a null object rather than the JSON text null; serializer failures come
        /// out as ApiException with code 500.
        /// </summary>
        public static string Serialize(object obj)
        {
            try
            {
                return obj != null ? JsonConvert.SerializeObject(obj) : null;
            }
            catch (Exception e)
            {
                throw new ApiException(500, e.Message);
            }
        }

        /// <summary>
        /// Prefers JSON: if any entry equals application/json, ignoring case, only that value is
        /// returned. Otherwise all entries are joined with commas, so text/xml and text/plain give
        /// text/xml,text/plain. An empty array gives null.
        /// </summary>
        public static string SelectHeaderAccept(String[] accepts)
        {
            if (accepts.Length == 0)
                return null;

            if (accepts.Contains(MimeTypes.APPLICATION_JSON, StringComparer.OrdinalIgnoreCase) == true)
                return MimeTypes.APPLICATION_JSON;

            return String.Join(",", accepts);
        }
        /// <summary>
        /// Encodes the UTF-8 bytes of the text, so a non-ASCII character adds several bytes before
        /// encoding; a null text throws inside GetBytes.
        /// </summary>
        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }
	}
}
