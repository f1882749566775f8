/*
 * Describes the template itself: the files, referenced through the agreement FileInfo type, a
 * name, a sharing mode and the template types. It sits inside LibraryCreationInfo.
 */
using Adobe.Sign.Api.Model.Agreements;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.LibraryDocuments
{
    [DataContract]
    public class LibraryDocumentCreationInfo
    {
        [DataMember(Name = "fileInfos")]
        public List<Agreements.FileInfo> FileInfos { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "librarySharingMode")]
        public LibrarySharingMode LibrarySharingMode { get; set; }
        [DataMember(Name = "libraryTemplateTypes")]
        public List<LibraryTemplateTypes> LibraryTemplateTypes { get; set; }
        /// <summary>
        /// Null lists are written as JSON null rather than left out, because no null-value handling
        /// is set.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
