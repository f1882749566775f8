/*
 * Shows the user's agreements in an embedded frame, using a view URL requested from the signing
 * service. The first request runs inside a long operation. It builds the API config from the root
 * web and the user's email, asks the views API for an agreement asset list URL with AutoLogin and
 * NoChrome set, and redirects back here with the processed flag and the encoded URL. The second
 * request makes that URL the frame source only if it is absolute http or https on the signing
 * service's domain; otherwise it shows the session-expired error page.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Model.Views;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Microsoft.SharePoint.Utilities;
using Adobe.Sign.Api.Configuration;
using Microsoft.SharePoint;
using Adobe.Sign.Filters;
using static Adobe.Sign.Utils.SPLongOperationUtils;
using Adobe.Sign.Api.Model;
using Utils = Adobe.Sign.Utils;

namespace SharepointOnpremSolution.Layouts.AdobeSign
{
    /// <summary>
    /// UserEmail, used to build the API config, comes from UserProfileFilter.
    /// </summary>
    public class ManagePage : UserProfileFilter
    {
        protected HtmlGenericControl embededManagePage;


        #region Page events region

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign ManagePage: Page_Load Enter");
                HtmlMeta meta = new HtmlMeta();
                meta.HttpEquiv = "X-UA-Compatible";
                meta.Content = "IE=11";
                Page.Header.Controls.AddAt(0, meta);
                NameValueCollection qscoll = Request.QueryString;
                var isRequestProcessed = qscoll[Constants.REQUEST_PROCESSED_PARAM];
                // Read up front, already decoded by the query string collection, but used only
                // when the processed flag is present.
                var viewURL = qscoll[Constants.IFRAME_URL];

                if (!string.IsNullOrEmpty(isRequestProcessed))
                {
                    if (viewURL != null && IsWebUrl(viewURL))
                    {
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign ManagePage: Loading ManagePage Url");
                        this.embededManagePage.Attributes["src"] = viewURL;
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign ManagePage: Loaded ManagePage Url ");
                    }
                    else
                    {
                        AdobeSignDiagnosticsService.LogError("Unable to find manage page url in query parameters of url");
                        SPUtility.TransferToErrorPage(AppUtils.GetLocalizedString("SESSION_EXPIRED", System.Globalization.CultureInfo.CurrentUICulture.LCID));
                    }
                    // Returning keeps the processed request from asking for a new view URL.
                    return;
                } 

                SPLongOperationExecutionParams longOperationParams = new SPLongOperationExecutionParams() {
                    LeadingHtml = AppUtils.GetLocalizedString("MANAGE_PAGE_LONG_OPERATION", System.Globalization.CultureInfo.CurrentUICulture.LCID)
                };

                DoInSPLongOperationContext(longOperationParams, () => {
                    // Built from the site collection's root web, whereas the send and library
                    // pages pass the current web.
                    AdobeSignApiConfig apiConfig = AppUtils.BuildAdobeSignConfig(SPContext.Current.Web.Site.RootWeb, UserEmail, this);
                    ViewsApi viewsApi = new ViewsApi();
                    AgreementAssetListRequest agreementAssetListRequest = new AgreementAssetListRequest();
                    agreementAssetListRequest.AutoLogin = true;
                    agreementAssetListRequest.NoChrome = true;

                    ViewUrl viewUrl = viewsApi.CreateAgreementAssetListUrl(apiConfig, agreementAssetListRequest);

                    longOperationParams.RedirectUrl = String.Format("{0}/{1}", Constants.APPLICATION_FOLDER_RELATIVE_LAYOUT, Constants.MANAGE_PAGE_NAME);
                    // Produces REQUEST_PROCESSED_PARAM=True&IFRAME_URL=<encoded view url>, which
                    // the processed branch above decodes.
                    longOperationParams.QueryParameter = String.Format("{0}={1}&{2}={3}",
                        Constants.REQUEST_PROCESSED_PARAM, true, Constants.IFRAME_URL,
                        HttpUtility.UrlEncode(viewUrl.ViewURL));
                }
                );
            }
            catch (ApiException apiException)
            {
                ExceptionUtility.handleException(apiException, true);
            }
            catch (Utils.ApplicationException ex)
            {
                ExceptionUtility.handleException(ex, true);
            }
            catch (System.Threading.ThreadAbortException) {
                // do nothing. This exception is thrown when SPLongOperation completes.
                AdobeSignDiagnosticsService.LogMessage("SPLongOperation completed for ManagePage");

            }
            catch (Exception ex)
            {
                // The ThreadAbortException catch must stay before this one, or the end of the long
                // operation would be logged as a failure.
                ExceptionUtility.handleException(ex, true);
            }
            finally
            {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign ManagePage:Page_Load Exit");
            }
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                && AppUtils.IsAdobeSignUrl(SPContext.Current.Web, uri);
        }
        #endregion


    }
}
