/*
 * Maps the reply to the base-URI lookup: the account's API access point, which the account setting
 * stores, and its web access point.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.BaseUris
{
    [DataContract]
    public class BaseUriInfo
    {
        [DataMember(Name = "apiAccessPoint")]
        public string ApiAccessPoint { get; set; }
        [DataMember(Name = "webAccessPoint")]
        public string WebAccessPoint { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
