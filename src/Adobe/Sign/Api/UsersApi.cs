/*
 * Creates a user in the signing service account.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Users;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    public class UsersApi : IUsersApi
    {
        public UserCreationResponse CreateUser(AdobeSignApiConfig config, UserCreationInfo userCreationInfo)
        {
            // The user info, password included, goes out as the JSON body; a rejected creation
            // surfaces as an ApiException from ApiClient, not as a null response.
            return ApiClient.Send<UserCreationResponse>(config, "users", Method.POST, MimeTypes.APPLICATION_JSON, MimeTypes.APPLICATION_JSON, userCreationInfo);
        }
    }
}
