using System.Runtime.Serialization;
namespace Adobe.Sign.Api.Model.Agreements
{
    /// <summary>
    /// A basic model class representing the details of source document/list item metadata field to set and  Agreement Id captured after a successful agreement transaction 
    /// </summary>
    [DataContract]
    public class AgreementInfo
    {
        /// <summary>
        /// Gets or Sets External Id
        /// </summary>
        [DataMember]
        public string ExternalId { get; set; }
        /// <summary>
        /// Gets or Sets Agreement Id
        /// </summary>
        [DataMember]
        public string AgreementId { get; set; }
        /// <summary>
        /// Gets or Sets Sender
        /// </summary>
        [DataMember]
        public string Sender { get; set; }
        /// <summary>
        /// Gets or Sets Status
        /// </summary>
        [DataMember]
        public string Status { get; set; }
        /// <summary>
        ///Gets or Sets  Custom List ID
        /// </summary>
        [DataMember]
        public string ListId { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement sent from source page
        /// </summary>
        [DataMember]
        public bool AgreementSent { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement Name
        /// </summary>
        [DataMember]
        public string AgreementName { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement Folder
        /// </summary>
        [DataMember]
        public string AgreementFolder { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement Display Date
        /// </summary>
        [DataMember]
        public string DisplayDate { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement List item ID
        /// </summary>
        [DataMember]
        public string ListItemId { get; set; }
        /// <summary>
        ///Gets or Sets  Agreement List item unique GUID Identifier
        /// </summary>
        [DataMember]
        public string ListItemGuid { get; set; }
        /// <summary>
        ///Gets or Sets  Flag to check whether the send document is custom list related
        /// </summary>
        [DataMember]
        public bool IsSourceCustomList { get; set; }
        /// <summary>
        ///Gets or Sets  Flag to check whether the status is final
        /// </summary>
        [DataMember]
        public bool IsStatusFinal { get; set; }
        /// <summary>
        ///Gets or Sets  Unique site Guid Identifier
        /// </summary>
        [DataMember]
        public string SiteId { get; set; }
        /// <summary>
        ///Gets or Sets  Participants information
        /// </summary>
        [DataMember]
        public string Participants { get; set; }
    }
}
