/*
 * Row model for the single account setting row: an integration key, two API access points and two
 * switches. AccountSettingManager reads the first row, or adds one with default values when the
 * list is empty.
 */
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class AccountSettingItem : Item
    {
        public virtual string IntegrationKey
        {
            get; set;
        }
        public virtual string ApiAccessPoint
        {
            get; set;
        }
        public virtual string BaseApiAccessPoint
        {
            get; set;
        }

        public virtual bool UserCustomProfileInfo
        {
            get; set;
        }

        public virtual bool DownloadAuditTrail
        {
            get; set;
        }
    }
}
