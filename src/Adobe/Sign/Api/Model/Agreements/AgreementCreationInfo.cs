/*
 * Root request body for creating an agreement. It pairs the document description with the
 * interactive options, and ToJson renders the whole nested tree. Members left null are still
 * written as JSON null under Json.NET's default settings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Wraaper object contains agreement creation information
    /// </summary>
    [DataContract]
    public class AgreementCreationInfo
    {
        /// <summary>
        /// A document creation info wrapper object
        /// </summary>
        [DataMember(Name = "documentCreationInfo")]
        public DocumentCreationInfo DocumentCreationInfo { get; set; }

        /// <summary>
        /// Interactive options info.
        /// </summary>
        [DataMember(Name = "options")]
        public InteractiveOptions Options { get; set; }

        /// <summary>
        /// Get the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
