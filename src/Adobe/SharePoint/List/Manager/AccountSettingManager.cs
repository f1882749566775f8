/*
 * Reads and writes the one account setting row in the list named by ACCOUNT_SETTING_LIST_NAME,
 * always through WebFactory.Elevated with the site collection's ID. GetAccountSetting takes the
 * first row, or adds a default row when the list is empty. UpdateAccountSetting writes the whole
 * item back, while UpdateAdobeSignApiAccessPoint writes only ApiAccessPoint.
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
    public class AccountSettingManager : ListManager
    {

        public AccountSettingManager(SPWeb site)
            : base(site, Constants.ACCOUNT_SETTING_LIST_NAME)
        {
        }

        public AccountSettingItem GetAccountSetting()
        {
            AccountSettingItem accountSettingItem = null;
            using (var webQuery = WebFactory.Elevated(site.Site.ID))
            {
                webQuery.Unsafe();
                IQueryList<AccountSettingItem> query = webQuery.GetByName<AccountSettingItem>(listName);
                try
                {
                    // First without a predicate throws InvalidOperationException only when the
                    // list has no rows; any rows after the first are ignored.
                    accountSettingItem = query.Items().First();
                    accountSettingItem = HtmlEncodeAccountSettingItem(accountSettingItem);
                }
                catch (InvalidOperationException e)
                {
                    AdobeSignDiagnosticsService.LogMessage("Account Setting for Adobe Sign App doesn't exist");
                    if (accountSettingItem == null)
                    {
                        AdobeSignDiagnosticsService.LogMessage("Creating Account Setting for Adobe Sign App");
                        // The default row takes BaseApiAccessPoint and both switches from
                        // ApiConfiguration and leaves IntegrationKey and ApiAccessPoint null; it
                        // is added and returned without encoding.
                        accountSettingItem = new AccountSettingItem();
                        accountSettingItem.BaseApiAccessPoint = ApiConfiguration.DEFAULT_ADOBE_SIGN_API_URL;
                        accountSettingItem.UserCustomProfileInfo = ApiConfiguration.CUSTOM_USER_PROFILE_INFO;
                        accountSettingItem.DownloadAuditTrail = ApiConfiguration.DOWNLOAD_AUDIT_TRAIL;
                        query.Add(accountSettingItem);
                    }

                }
                return accountSettingItem;
            }
            
        }

        public void UpdateAccountSetting(AccountSettingItem accountSettingItem)
        {
            using (var webQuery = WebFactory.Elevated(site.Site.ID))
            {
                webQuery.Unsafe();
                IQueryList<AccountSettingItem> query = webQuery.GetByName<AccountSettingItem>(listName);
                // Writes all fields of the given item back, unlike the method below, which writes
                // only ApiAccessPoint.
                query.Update(accountSettingItem, true);
            }
        }

            public void UpdateAdobeSignApiAccessPoint(AccountSettingItem accountSettingItem)
            {
            using (var webQuery = WebFactory.Elevated(site.Site.ID))
            {
                webQuery.Unsafe();
                IQueryList<AccountSettingItem> query = webQuery.GetByName<AccountSettingItem>(listName);
                // The selector limits the write to ApiAccessPoint, so the item's other fields,
                // changed or not, leave the stored row as it is.
                query.Update(accountSettingItem, true, i => i.ApiAccessPoint);
            }
        }

        /// <summary>
        /// Encodes the key and both access points in place and returns the same instance; the two
        /// boolean switches are left alone.
        /// </summary>
        public AccountSettingItem HtmlEncodeAccountSettingItem(AccountSettingItem accountSettingItem)
        {
            accountSettingItem.IntegrationKey = SPHttpUtility.HtmlEncode(accountSettingItem.IntegrationKey);
            accountSettingItem.BaseApiAccessPoint = SPHttpUtility.HtmlEncode(accountSettingItem.BaseApiAccessPoint);
            accountSettingItem.ApiAccessPoint = SPHttpUtility.HtmlEncode(accountSettingItem.ApiAccessPoint);
            return accountSettingItem;
        }

    }
}
