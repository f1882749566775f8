/*
 * On each load, checks the current user's role and email, then asks the signing service for a URL
 * to its agreement list view and sets it as the source of an embedded element. The local
 * errorMessage carries the outcome of the first failed check or of a catch through to the finally
 * block. Only there is the embedded page swapped for the error element when a message exists.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Adobe.SharePoint.Profile;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Views;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;

namespace SharepointOnpremSolution.WebParts.Manage_Agreements
{
    /// <summary>
    /// The two protected fields are bound to elements in the markup; one hosts the embedded service
    /// page and the other shows an error message.
    /// </summary>
    public class Manage_AgreementsUserControl : UserControl
    {
        protected HtmlGenericControl embededManagePage;
        protected HtmlGenericControl errorDiv;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The compatibility meta tag is inserted at index 0 so that it comes first in the
            // head, where Internet Explorer reads document-mode tags.
            HtmlMeta compatibilityMeta = new HtmlMeta();
            compatibilityMeta.HttpEquiv = "X-UA-Compatible";
            compatibilityMeta.Content = "IE=11";
            Page.Header.Controls.AddAt(0, compatibilityMeta);

            string errorMessage = string.Empty;
            try
            {
                // Reading the root web throws when no context is available, and that exception is
                // caught by the general catch below.
                _ = SPContext.Current.Site.RootWeb;
                // A failed role or email check records its message and returns, so no view URL is
                // requested for that user; the finally block still shows the message.
                if (AppUtils.GetCurrentUserRole().Equals(Role.NONE))
                {
                    AdobeSignDiagnosticsService.LogMessage(string.Format("User {0} dont have enough permission to use Adobe Sign", SPContext.Current.Web.CurrentUser.LoginName));
                    errorMessage = AppUtils.GetLocalizedString("INSUFFICIENT_PERMISSION", CultureInfo.CurrentUICulture.LCID);
                    return;
                }

                UserProfile userProfile = AppUtils.GetCurrentUserProfileInfo();
                if (string.IsNullOrEmpty(userProfile.UserEmail))
                {
                    AdobeSignDiagnosticsService.LogMessage(string.Format("User {0} Email is not configured", SPContext.Current.Web.CurrentUser.LoginName));
                    errorMessage = AppUtils.GetLocalizedString("INVALID_USER_EMAIL", CultureInfo.CurrentUICulture.LCID);
                    return;
                }

                // Builds the API configuration from the root web and the user's email; the third
                // argument is passed as null.
                AdobeSignApiConfig adobeSignConfig = AppUtils.BuildAdobeSignConfig(SPContext.Current.Web.Site.RootWeb, userProfile.UserEmail, null);
                ViewsApi viewsApi = new ViewsApi();
                AgreementAssetListRequest assetListRequest = new AgreementAssetListRequest();
                assetListRequest.AutoLogin = true;
                assetListRequest.NoChrome = true;
                ViewUrl viewUrl = viewsApi.CreateAgreementAssetListUrl(adobeSignConfig, assetListRequest);
                // The view URL becomes the src attribute of the embedded element, so the browser
                // loads the service page directly.
                embededManagePage.Attributes["src"] = viewUrl.ViewURL;
            }
            catch (ApiException ex)
            {
                // All three handlers call the same routine with false. C# requires the specific
                // exception types to be caught before Exception, which is why this order is kept.
                errorMessage = ExceptionUtility.handleException(ex, false);
            }
            catch (Adobe.Sign.Utils.ApplicationException ex)
            {
                errorMessage = ExceptionUtility.handleException(ex, false);
            }
            catch (Exception ex)
            {
                errorMessage = ExceptionUtility.handleException(ex, false);
            }
            finally
            {
                // The finally block runs both after success and after a catch, so any message set
                // by a check or by a handler hides the embedded page.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    errorDiv.InnerText = errorMessage;
                    errorDiv.Visible = true;
                    embededManagePage.Visible = false;
                }
            }
        }
    }
}
