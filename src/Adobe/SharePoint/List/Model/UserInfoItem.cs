/*
 * Row model that links a SharePoint person field to an email and a name; UserInfoManager matches
 * rows by the person's Id.
 */
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class UserInfoItem : Item
    {
        
        public virtual Person SharePointUser { get; set; }
        public virtual string UserEmail { get; set; }
        public virtual string UserFirstName { get; set; }
        public virtual string UserLastName { get; set; }
    }
}
