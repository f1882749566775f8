/*
 * Row model that pairs a login name and a custom list id with one remembered document URL, looked
 * up by RememberSelectionManager.
 */
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class RememberSelectionItem : Item
    {
        public virtual string LoginName
        {
            get; set;
        }

        public virtual string CustomListId
        {
            get; set;
        }

        public virtual string DocumentRelativeURL
        {
            get; set;
        }
    }
}
