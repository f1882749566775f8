/*
 * Base of the pages that act for the user on the signing service. After the role check it reads
 * the user's profile and refuses, with the localized INVALID_USER_EMAIL text, a user without an
 * email address; otherwise UserEmail holds that address.
 */
using System;
using Adobe.SharePoint.Profile;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;

namespace Adobe.Sign.Filters
{
    public class UserProfileFilter : AuthorizationFilter
    {
        protected string UserEmail { get; private set; }

        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            UserProfile userProfile = AppUtils.GetCurrentUserProfileInfo();
            if (string.IsNullOrEmpty(userProfile.UserEmail))
            {
                AdobeSignDiagnosticsService.LogMessage(string.Format("User {0} Email is not configured", SPContext.Current.Web.CurrentUser.LoginName));
                ExceptionUtility.handleException(new Utils.ApplicationException(ApplicationExceptionCode.INVALID_USER_EMAIL), true);
            }
            UserEmail = userProfile.UserEmail;
        }
    }
}
