/*
 * Wraps the caller's own identifier in an object with a single id key. In the JSON it appears as
 * an object with id inside documentCreationInfo.externalId, not as a bare string.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// External Identifier. Supports string subtype to identify the external identifier.
    /// </summary>
    [DataContract]
    public class ExternalId
    {
        /// <summary>
        /// External Identifier string identifier of an agreement.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
