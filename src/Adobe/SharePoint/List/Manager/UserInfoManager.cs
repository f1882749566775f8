/*
 * Finds the stored email and name for a SharePoint user id in the list named by
 * USER_INFO_LIST_NAME, opened through WebFactory.Elevated by the site collection's ID. Unlike the
 * other managers, it never adds a row: no match, or any exception while reading, yields null.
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
    public class UserInfoManager : ListManager
    {
        public UserInfoManager(SPWeb site)
            : base(site, Constants.USER_INFO_LIST_NAME)
        {
        }

        public UserInfoItem GetUserInfo(int userID)
        {
            using (var webQuery = WebFactory.Elevated(site.Site.ID))
            {
                webQuery.Unsafe();
                IQueryList<UserInfoItem> query = webQuery.GetByName<UserInfoItem>(listName);
                try
                {
                    // Rows are scanned one by one, skipping rows with an empty person field, and
                    // the first whose person field Id equals userID is encoded and returned; the
                    // using block still disposes the web on this early return.
                    foreach (UserInfoItem item in query.Items())
                        if (item.SharePointUser != null && item.SharePointUser.Id == userID)
                            return HtmlEncodeUserInfoItem(item);
                }
                catch (Exception e)
                {
                    AdobeSignDiagnosticsService.LogError(String.Format("Error occurred while fetching user information from {0} list. {1}", listName, e.Message));
                }
            }
            return null;
        }

        /// <summary>
        /// Encodes the email and both names in place on the same instance.
        /// </summary>
        public UserInfoItem HtmlEncodeUserInfoItem(UserInfoItem userInfoItem)
        {
            userInfoItem.UserEmail = SPHttpUtility.HtmlEncode(userInfoItem.UserEmail);
            userInfoItem.UserFirstName = SPHttpUtility.HtmlEncode(userInfoItem.UserFirstName);
            userInfoItem.UserLastName = SPHttpUtility.HtmlEncode(userInfoItem.UserLastName);
            return userInfoItem;
        }
    }
}
