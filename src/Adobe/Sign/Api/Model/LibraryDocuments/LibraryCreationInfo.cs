/*
 * Top-level body for creating a library template. It pairs the template details with the same
 * InteractiveOptions type that agreements use; ToJson writes them under
 * libraryDocumentCreationInfo and options.
 */
using Adobe.Sign.Api.Model.Agreements;
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.LibraryDocuments
{
    [DataContract]
    public class LibraryCreationInfo
    {
        [DataMember(Name = "libraryDocumentCreationInfo")]
        public LibraryDocumentCreationInfo LibraryDocumentCreationInfo { get; set; }
        [DataMember(Name = "options")]
        public InteractiveOptions Options { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
