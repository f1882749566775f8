/*
 * Reads the remembered document selection for a user and a custom list from the list named by
 * REMEMBER_SELECTION_LIST_NAME. When no row matches, a default row with an empty URL is added and
 * returned, so callers always get an item back. Found rows are HTML-encoded before they are
 * returned; new rows are not.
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

namespace Adobe.SharePoint.List.Manager
{
    public class RememberSelectionManager : ListManager
    {

        public RememberSelectionManager(SPWeb site)
            : base(site, Constants.REMEMBER_SELECTION_LIST_NAME)
        {
        }

        public RememberSelectionItem GetRememberSelection(string loginName, string listId)
        {
            RememberSelectionItem rememberSelection = null;
            using (IQueryWeb webQuery = WebFactory.Open(site))
            {
                webQuery.Unsafe();
                IQueryList<RememberSelectionItem> query = webQuery.GetByName<RememberSelectionItem>(listName);
                try
                {
                    // First throws InvalidOperationException when no row matches both values, and
                    // that exception, not a null test, selects the create path. When several rows
                    // match, the first one returned is used.
                    rememberSelection = query.Items().First(i => i.LoginName == loginName && i.CustomListId == listId);
                    rememberSelection = HtmlEncodeRememberSelectionItem(rememberSelection);
                }
                catch (InvalidOperationException e)
                {
                    AdobeSignDiagnosticsService.LogMessage(String.Format("Saved document entry doesn't exist for custom list {0} of user {1}", listId, loginName));
                    if (rememberSelection == null)
                    {
                        AdobeSignDiagnosticsService.LogMessage(String.Format("Creating Default Document entry for {0} and {1}", loginName, listId));
                        rememberSelection = new RememberSelectionItem();
                        rememberSelection.LoginName = loginName;
                        rememberSelection.CustomListId = listId;
                        rememberSelection.DocumentRelativeURL = String.Empty;
                        // The new row is stored before the method returns, so later calls for the
                        // same pair find it instead of adding another.
                        query.Add(rememberSelection);
                    }
                }
            }
           
            return rememberSelection;
        }

        /// <summary>
        /// Encodes the three text fields in place and returns the same instance, so the caller's
        /// object changes too; for example, a URL containing &amp; comes back with &amp;amp;.
        /// </summary>
        public RememberSelectionItem HtmlEncodeRememberSelectionItem(RememberSelectionItem rememberSelection)
        {
            rememberSelection.DocumentRelativeURL = SPHttpUtility.HtmlEncode(rememberSelection.DocumentRelativeURL);
            rememberSelection.CustomListId = SPHttpUtility.HtmlEncode(rememberSelection.CustomListId);
            rememberSelection.LoginName = SPHttpUtility.HtmlEncode(rememberSelection.LoginName);
            return rememberSelection;
        }
    }
}
