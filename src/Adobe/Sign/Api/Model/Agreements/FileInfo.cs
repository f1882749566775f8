/*
 * Refers to an already uploaded document by its transient id instead of carrying file bytes.
 * Agreement and library requests both list these to say which uploads to include.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Supports file upload using a transient document identifier.
    /// </summary>
    [DataContract]
    public class FileInfo
    {
        /// <summary>
        /// Transient document identifier.
        /// </summary>
        [DataMember(Name = "transientDocumentId")]
        public string TransientDocumentId { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
