/*
 * Wraps the id the service returns after a document upload, the same kind of id that FileInfo
 * carries into agreement and library requests.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Adobe.Sign.Api.Model.TransientDocuments
{
    /// <summary>
    /// Wrapper response of transient document creation 
    /// </summary>
    [DataContract]
    public class TransientDocumentResponse
    {
        /// <summary>
        /// The ID of the transient document 
        /// </summary>
        [DataMember(Name = "transientDocumentId")]
        public string TransientDocumentId { get; set; }

        /// <summary>
        /// Gets the string presentation of the object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null id leaves the label with nothing after it.
            var sb = new System.Text.StringBuilder();
            sb.Append("class TransientDocumentResponse {\n");
            sb.Append("  TransientDocumentId: ").Append(TransientDocumentId).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // The output key follows the DataMember name transientDocumentId, not the property
            // name.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

    }
}
