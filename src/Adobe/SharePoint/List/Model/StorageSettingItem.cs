/*
 * Row model that gives a site id a storage folder URL and title; empty values mean the default
 * storage is used.
 */
using System.Collections.Generic;
using SharepointCommon;

namespace Adobe.SharePoint.List.Model
{
    public class StorageSettingItem : Item
    {
      
        public virtual string SiteId
        {
            get; set;
        }

        public virtual string FolderURL
        {
            get; set;
        }

        public virtual string FolderTitle
        {
            get; set;
        }
    }
}
