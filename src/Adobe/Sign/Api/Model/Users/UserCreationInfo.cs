/*
 * Request body for creating a user on the signing service: the email, both names and the initial
 * password, under the JSON keys email, firstName, lastName and password.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Users
{
    [DataContract]
    public class UserCreationInfo
    {
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }
        [DataMember(Name = "lastName")]
        public string LastName { get; set; }
        [DataMember(Name = "password")]
        public string Password { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
