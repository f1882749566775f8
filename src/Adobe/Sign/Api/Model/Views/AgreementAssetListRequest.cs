/*
 * Request body for the URL of the user's agreement list page: whether the user is logged in
 * automatically and whether the page is shown without its header and footer.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Views
{
    [DataContract]
    public class AgreementAssetListRequest
    {
        [DataMember(Name = "autoLogin")]
        public bool AutoLogin { get; set; }
        [DataMember(Name = "noChrome")]
        public bool NoChrome { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
