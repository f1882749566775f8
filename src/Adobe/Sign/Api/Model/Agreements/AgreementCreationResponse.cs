/*
 * Maps the reply to an agreement creation, in the same shape as LibraryCreationResponse but with
 * agreementId in place of libraryDocumentId. Expiration is a non-nullable DateTime, so a reply
 * without it becomes DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
    namespace Adobe.Sign.Api.Model.Agreements
    {

        [DataContract]
        public class AgreementCreationResponse
        {
            [DataMember(Name = "expiration")]
            public DateTime Expiration { get; set; }
            [DataMember(Name = "agreementId")]
            public string AgreementId { get; set; }
            [DataMember(Name = "embeddedCode")]
            public string EmbeddedCode { get; set; }
            [DataMember(Name = "url")]
            public string Url { get; set; }
        }
    }
