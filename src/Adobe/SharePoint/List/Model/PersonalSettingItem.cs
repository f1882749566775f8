/*
 * Row model for one user's defaults, keyed by LoginName: an agreement name and message plus two
 * list switches. A new row starts with empty text, DocumentFromSharepointForList set to true and
 * RememberDocumentSelectionForList set to false.
 */
using System;
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class PersonalSettingItem : Item
    {
        public virtual string AgreementName
        {
            get; set;
        }

        public virtual string AgreementMessage
        {
            get; set;
        }

        public virtual string LoginName
        {
            get; set;
        }

        public virtual Boolean DocumentFromSharepointForList
        {
            get; set;
        }

        public virtual Boolean RememberDocumentSelectionForList
        {
            get; set;
        }
    }
}
