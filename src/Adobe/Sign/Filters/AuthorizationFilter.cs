/*
 * Base of the add-in's application pages. Before the page loads it finds the current user's role
 * and refuses, with the localized INSUFFICIENT_PERMISSION text, a user who is neither a site
 * collection administrator nor in one of the add-in's groups.
 */
using System;
using System.Web.UI;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;

namespace Adobe.Sign.Filters
{
    public class AuthorizationFilter : Page
    {
        /// <summary>
        /// Role of the current user, set before Page_Load runs.
        /// </summary>
        protected Role UserRole { get; private set; }

        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            UserRole = AppUtils.GetCurrentUserRole();
            if (UserRole == Role.NONE)
            {
                AdobeSignDiagnosticsService.LogMessage(string.Format("User {0} dont have enough permission to use {1}", SPContext.Current.Web.CurrentUser.LoginName, Constants.COMPANY_NAME));
                ExceptionUtility.handleException(new Utils.ApplicationException(ApplicationExceptionCode.INSUFFICIENT_PERMISSION), true);
            }
        }
    }
}
