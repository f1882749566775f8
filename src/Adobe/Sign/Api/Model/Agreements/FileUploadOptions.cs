/*
 * Holds three nullable switches for where a signer may pick files from: library documents, the
 * local file system or web connectors. Each maps to its own key. A switch left null is written as
 * null, not as false, so setting only LocalFile still sends the other two keys.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Choose from a configurable set of sources that you want the signer to choose. By default local file allowed.
    /// </summary>
    [DataContract]
    public class FileUploadOptions
    {
        /// <summary>
        /// Signer can choose from Library Documents.
        /// </summary>
        [DataMember(Name = "libraryDocument")]
        public bool? LibraryDocument { get; set; }
        /// <summary>
        /// Signer can choose to upload from Local File System.
        /// </summary>
        [DataMember(Name = "localFile")]
        public bool? LocalFile { get; set; }
        /// <summary>
        /// Signer can choose from Web Connectors.
        /// </summary>
        [DataMember(Name = "webConnectors")]
        public bool? WebConnectors { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
