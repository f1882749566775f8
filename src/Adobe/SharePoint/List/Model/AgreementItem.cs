/*
 * Row model for one agreement in the agreement list. ExternalId is its lookup key and SiteId names
 * the web it came from. AgreementSent, IsStatusFinal and Participants decide whether the scheduled
 * job still refreshes the row: a sent row is picked up while it is not final or has no
 * participants.
 */
using System;
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class AgreementItem : Item
    {


        public virtual string ExternalId { get; set; }
        public virtual String AgreementId { get; set; }
        public virtual String Sender { get; set; }
        public virtual string Status { get; set; }
        public virtual string ListId { get; set; }
        public virtual Boolean AgreementSent { get; set; }
        public virtual string AgreementName { get; set; }
        public virtual string AgreementFolder { get; set; }
        public virtual string DisplayDate { get; set; }
        public virtual string ListItemId { get; set; }
        public virtual string ListItemGuid { get; set; }
        public virtual Boolean IsSourceCustomList { get; set; }
        public virtual Boolean IsStatusFinal { get; set; }
        public virtual string SiteId { get; set; }
        public virtual string SignedPDFUrl { get; set; }
        public virtual string Participants { get; set; }
        
        
    }
}
