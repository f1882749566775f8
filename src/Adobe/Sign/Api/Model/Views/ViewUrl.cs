/*
 * Maps the reply to a view request: the URL of the requested page on the signing service.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Views
{
    [DataContract]
    public class ViewUrl
    {
        [DataMember(Name = "viewURL")]
        public string ViewURL { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
