/*
 * Declares the call that creates a user on the signing service from a UserCreationInfo and returns
 * a UserCreationResponse, with settings given per call.
 */
using Adobe.Sign.Api.Model.Users;
using Adobe.Sign.Api.Configuration;

namespace Adobe.Sign.Api
{
    public interface IUsersApi
    {
        /// <summary>
        ///     POST User Creation
        ///     Create an Adobe Sign user
        /// </summary>
        /// <param name="config"></param>
        /// <returns>UserCreationResponse</returns>
        UserCreationResponse CreateUser(AdobeSignApiConfig config, UserCreationInfo userCreationInfo);
    }
}
