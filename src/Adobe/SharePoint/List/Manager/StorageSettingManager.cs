/*
 * Returns the storage folder setting for one site id from the list named by STORAGE_LIST_NAME,
 * opened through WebFactory.Elevated by the site collection's ID. A found row is HTML-encoded and
 * then its decoded folder URL length is checked. When no row exists, a new empty row is added and
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adobe.SharePoint.List.Model;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using SharepointCommon;
using Adobe.Sign.Utils;
using Adobe.Sign.Logging;
using Adobe.Sign.Api.Configuration;

namespace Adobe.SharePoint.List.Manager
{
    public class StorageSettingManager : ListManager
    {
        public StorageSettingManager(SPWeb site)
            : base(site, Constants.STORAGE_LIST_NAME)
        {
        }

        public StorageSettingItem GetStorageSetting(string id)
        {
            StorageSettingItem storageSettingItem = null;
            using (var webQuery = WebFactory.Elevated(site.Site.ID))
            {
                webQuery.Unsafe();
                IQueryList<StorageSettingItem> query = webQuery.GetByName<StorageSettingItem>(listName);
                try
                {
                    // First throws InvalidOperationException when no row has this SiteId, which
                    // leads to the create path; with duplicates, the first row is used.
                    storageSettingItem = query.Items().First(i => i.SiteId == id);
                    storageSettingItem = HtmlEncodeStorageSettingItem(storageSettingItem);
                    // The length is measured on the decoded URL, so each & in the URL counts as one
                    // character. A URL over MAX_FOLDER_URL_LENGTH has its URL and title cleared
                    // on the returned object only; the stored row keeps its values.
                    if (!string.IsNullOrEmpty(storageSettingItem.FolderURL) && SPHttpUtility.HtmlDecode(storageSettingItem.FolderURL).Length > ApiConfiguration.MAX_FOLDER_URL_LENGTH)
                    {
                        AdobeSignDiagnosticsService.LogError(String.Format("Default storage will be used. Folder URL must be within 128 characters limit: {0}", storageSettingItem.FolderURL));
                        storageSettingItem.FolderURL = string.Empty;
                        storageSettingItem.FolderTitle = string.Empty;
                    }
                }
                catch (InvalidOperationException e)
                {
                    AdobeSignDiagnosticsService.LogMessage(String.Format("Stroage Setting for site {0} doesn't exist", id));
                    if (storageSettingItem == null)
                    {
                        AdobeSignDiagnosticsService.LogMessage(String.Format("Creating Stroage Setting for site {0}", id));
                        storageSettingItem = new StorageSettingItem();
                        storageSettingItem.SiteId = id;
                        storageSettingItem.FolderURL = "";
                        storageSettingItem.FolderTitle = "";
                        // The new row stores an empty folder URL and title, the same state the
                        // length check produces for the caller.
                        query.Add(storageSettingItem);
                    }
                }
                return storageSettingItem;
            }
        }

        /// <summary>
        /// Encodes the three fields in place and returns the same instance.
        /// </summary>
        public StorageSettingItem HtmlEncodeStorageSettingItem(StorageSettingItem storageSettingItem)
        {
            storageSettingItem.SiteId = SPHttpUtility.HtmlEncode(storageSettingItem.SiteId);
            storageSettingItem.FolderURL = SPHttpUtility.HtmlEncode(storageSettingItem.FolderURL);
            storageSettingItem.FolderTitle = SPHttpUtility.HtmlEncode(storageSettingItem.FolderTitle);
            return storageSettingItem;
        }

    }
}
