/*
 * Maps the reply to a library creation: the new library document id, an expiration time, and the
 * embeddedCode and url fields. Expiration is a non-nullable DateTime, so a reply without it leaves
 * the value at DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
    namespace Adobe.Sign.Api.Model.LibraryDocuments
    {

        [DataContract]
        public class LibraryCreationResponse
        {
            [DataMember(Name = "expiration")]
            public DateTime Expiration { get; set; }
            [DataMember(Name = "libraryDocumentId")]
            public string LibraryDocumentId { get; set; }
            [DataMember(Name = "embeddedCode")]
            public string EmbeddedCode { get; set; }
            [DataMember(Name = "url")]
            public string Url { get; set; }
        }
    }
