/*
 * Describes the agreement being sent: its name, email message, callback text, uploaded files, an
 * external id object and merge-field values. It sits inside AgreementCreationInfo and holds lists
 * of FileInfo and MergeFieldInfo plus one ExternalId, so serializing the root writes all of them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// Wrapper contains detailed information about the document being created
    /// </summary>
    [DataContract]
    public class DocumentCreationInfo
    {
        /// <summary>
        /// Callback information you supplied when posting or modifying an Agreement.
        /// </summary>
        [DataMember(Name = "callbackInfo")]
        public string CallbackInfo { get; set; }
        /// <summary>
        /// The message put in the email.
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
        /// <summary>
        /// List of  file infos for the document that needs to be uploaded
        /// </summary>
        [DataMember(Name = "fileInfos")]
        public List<FileInfo> FileInfos { get; set; }
        /// <summary>
        /// External Identifier. Supports string subtype to identify the external identifier.
        /// </summary>
        [DataMember(Name = "externalId")]
        public ExternalId ExternalId { get; set; }
        /// <summary>
        /// Name of the agreement
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
        /// <summary>
        /// mergeFieldInfo element allows you to name a merge field and give it a value. 
        /// </summary>
        [DataMember(Name = "mergeFieldInfo")]
        public List<MergeFieldInfo> MergeFieldInfo { get; set; }
        /// <summary>
        /// Renders this object and its nested lists on their own; null lists appear as JSON null
        /// rather than as empty arrays.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
