/*
 * Loads the current user's personal settings into protected fields the settings page can read, and
 * does the same with the account and storage settings for administrators. Personal values come
 * from the root web and are looked up by login name. The admin branch reads the single account
 * setting, reads the storage setting by the current web's ID and copies the folder URL length
 * limit. For other users the admin fields keep their defaults of 0, false or null.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Filters;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Adobe.SharePoint.List.Manager;
using Microsoft.SharePoint.Administration;
using Adobe.SharePoint.List.Model;
using Utils = Adobe.Sign.Utils;
using AdobeSignUserRole = Adobe.Sign.Utils.Role;

namespace SharepointOnpremSolution.Layouts.AdobeSign
{
    public class SettingPage : AuthorizationFilter {
        #region Initialization region

        /// <summary>
        /// Ids of the personal, account and storage setting items, with the remaining fields
        /// holding those items' values.
        /// </summary>
        protected int currentUserPersonalSettingListId;
        protected string personalSettingAgreementName;
        protected string personalSettingMessage;
        protected int currentUserAccountSettingListId;
        protected bool accountSettingUserProfileCheck;
        protected bool accountSettingAuditTrailCheck;
        protected string accountSettingIntegrationKey;
        protected string savedAgreementDestinationFolder;
        protected string savedFolderURL;
        protected int currentUserAgreementStorageListId;
        /// <summary>
        /// Copied from ApiConfiguration.MAX_FOLDER_URL_LENGTH, the same limit the send page
        /// enforces on library folder URLs; set only for administrators.
        /// </summary>
        protected int max_folder_url_length;
        protected bool documentFromSharepointForList;
        protected bool rememberDocumentSelectionForList;

        #endregion

        #region Page events region

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign SettingPage: Page_Load Enter");
                HtmlMeta meta = new HtmlMeta();
                meta.HttpEquiv = "X-UA-Compatible";
                meta.Content = "IE=11";
                Page.Header.Controls.AddAt(0, meta);
                PersonalSettingManager settingManager = new PersonalSettingManager(SPContext.Current.Web.Site.RootWeb);
                // Looked up by login name, as the send page does, so the values shown here are the
                // ones a send will use.
                PersonalSettingItem personalSettingItem = settingManager.GetPersonalSetting(SPContext.Current.Web.CurrentUser.LoginName);
                currentUserPersonalSettingListId = personalSettingItem.Id;
                personalSettingAgreementName = personalSettingItem.AgreementName;
                personalSettingMessage = personalSettingItem.AgreementMessage;
                documentFromSharepointForList = personalSettingItem.DocumentFromSharepointForList;
                rememberDocumentSelectionForList = personalSettingItem.RememberDocumentSelectionForList;

                // UserRole comes from AuthorizationFilter; any role other than ADMIN skips the
                // account and storage settings.
                if (UserRole == AdobeSignUserRole.ADMIN)
                {
                    AccountSettingManager accountSettingsManager = new AccountSettingManager(SPContext.Current.Web.Site.RootWeb);
                    AccountSettingItem accountSettingItem = accountSettingsManager.GetAccountSetting();
                    currentUserAccountSettingListId = accountSettingItem.Id;
                    accountSettingUserProfileCheck = accountSettingItem.UserCustomProfileInfo;
                    accountSettingAuditTrailCheck = accountSettingItem.DownloadAuditTrail;
                    accountSettingIntegrationKey = accountSettingItem.IntegrationKey;

                    StorageSettingManager agreementFolderSettingManager = new StorageSettingManager(SPContext.Current.Web.Site.RootWeb);
                    // Holds the current web's ID as a string, the same value the send page stores
                    // as an agreement's SiteId.
                    string currentWebId = SPContext.Current.Web.ID.ToString();
                    StorageSettingItem storageSettingItem = agreementFolderSettingManager.GetStorageSetting(currentWebId);
                    savedAgreementDestinationFolder = storageSettingItem.FolderTitle;
                    savedFolderURL = storageSettingItem.FolderURL;
                    currentUserAgreementStorageListId = storageSettingItem.Id;
                    max_folder_url_length = ApiConfiguration.MAX_FOLDER_URL_LENGTH;
                }

            }
            catch (ApiException apiException)
            {
                ExceptionUtility.handleException(apiException, true);
            }
            catch (Utils.ApplicationException ex)
            {
                ExceptionUtility.handleException(ex, true);
            }
            catch (Exception ex)
            {
                ExceptionUtility.handleException(ex, true);
            }
            finally
            {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign SettingPage:Page_Load Exit");
            }
        }
        #endregion
    }
}
