/*
 * Maps the agreement detail reply and the user agreement list reply into nested classes, each
 * bound to its JSON key by DataMember name. An agreement holds participant sets, each with member
 * emails, roles and a status, and a separate list of next participant sets that name members by
 * email. UserAgreementsResponse wraps a list of entries, each with a name, a display date and an
 * agreement id. Nothing here checks values, and missing lists stay null, so callers must test them
 * before iterating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
    namespace Adobe.Sign.Api.Model.Agreements
    {

        /// <summary>
        /// Defines the AgreementInfoResponse class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class AgreementInfoResponse
        {
            [DataMember(Name = "nextParticipantSetInfos")]
            public List<NextParticipantSetInfo> NextParticipantsList { get; set; }
            [DataMember(Name = "participantSetInfos")]
            public List<ParticipantSetInfo> ParticipantsList { get; set; }
        }

        /// <summary>
        /// Defines the NextParticipantSetInfo class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class NextParticipantSetInfo
        {
            [DataMember(Name = "nextParticipantSetMemberInfos")]
            public List<NextParticipantInfo> NextParticipantInfoList { get; set; }
        }

        /// <summary>
        /// Defines the NextParticipantInfo class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class NextParticipantInfo
        {
            /// <summary>
            /// The lower-case property name matches the JSON key; each entry is one member of a
            /// next participant set.
            /// </summary>
            [DataMember(Name = "email")]
            public string email { get; set; }
        }

        /// <summary>
        /// Defines the ParticipantSetInfo class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class ParticipantSetInfo
        {
            /// <summary>
            /// Roles and status are held per set, not per member, so all members of one set are
            /// reported under one status.
            /// </summary>
            [DataMember(Name = "participantSetMemberInfos")]
            public List<ParticipantInfo> ParticipantInfoList { get; set; }
            [DataMember(Name = "roles")]
            public List<UserRolesType> roles { get; set; }
            [DataMember(Name = "status")]
            public UserAgreementStatusType status { get; set; }
        }

        /// <summary>
        /// Defines the ParticipantInfo class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class ParticipantInfo
        {
            [DataMember(Name = "email")]
            public string email { get; set; }
        }


        /// <summary>
        /// Defines the UserAgreementsResponse class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class UserAgreementsResponse
        {
            [DataMember(Name = "userAgreementList")]
            public List<UserAgreement> UserAgreementList { get; set; }
        }

        /// <summary>
        /// Defines the UserAgreement class that indicates the entire agreement information based on Agreement ID
        /// </summary>
        [DataContract]
        public class UserAgreement
        {
            /// <summary>
            /// Bound to the capitalised keys DisplayDate and Name, unlike the camel-case keys
            /// elsewhere. Json.NET falls back to a case-insensitive match when no exact key exists.
            /// A missing date leaves the non-nullable field at DateTime.MinValue.
            /// </summary>
            [DataMember(Name = "DisplayDate")]
            public DateTime displayDate { get; set; }
            [DataMember(Name = "Name")]
            public string name { get; set; }
            [DataMember(Name = "agreementId")]
            public string AgreementId { get; set; }
        }
    }
