/*
 * Adds the IE=11 compatibility tag and captures the current web for the status page, passing any
 * failure while reading the context to ExceptionUtility.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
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
using Utils = Adobe.Sign.Utils;

namespace SharepointOnpremSolution.Layouts.AdobeSign
{
    public class StatusPage : UserProfileFilter
    {
        
        /// <summary>
        /// The web the request runs in, set on every load.
        /// </summary>
        protected SPWeb currentSite;
        #region Page events region

        protected void Page_Load(object sender, EventArgs e)
        {
            // The tag is added before the try block, so a failure here is not handled by
            // ExceptionUtility and the entry log line is not written.
            HtmlMeta meta = new HtmlMeta();
            meta.HttpEquiv = "X-UA-Compatible";
            meta.Content = "IE=11";
            Page.Header.Controls.AddAt(0, meta);

            try
            {
                currentSite = SPContext.Current.Web;
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign StatusPage: Page_Load Enter");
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
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign StatusPage:Page_Load Exit");
            }
        }
        #endregion
    }
}
