/*
 * Creates a reusable document template from the selected library files and shows the signing
 * service's authoring page in an embedded frame. Page_Load handles two requests. The first uploads
 * the files inside a long operation, creates a library document shared at user level, and sets a
 * redirect back to this page with the processed flag and the encoded authoring URL. The second
 * sees that flag and makes the URL the frame source if it is absolute http or https on the signing
 * service's domain; otherwise it shows the session-expired error page.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;
using Microsoft.SharePoint;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
using System.Collections.Specialized;
using Adobe.Sign.Utils;
using Adobe.Sign.Logging;
using System.Collections.Generic;
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Filters;
using Adobe.Sign.Api.Model.LibraryDocuments;
using static Adobe.Sign.Utils.SPLongOperationUtils;
using Utils = Adobe.Sign.Utils;

namespace SharepointOnpremSolution.Layouts.AdobeSign {
    public class LibraryPage : ListItemActionFilter
    {
        protected HtmlGenericControl embededLibraryPage;
        private SPWeb rootWeb;
        private SPWeb currentSite;

        protected void Page_Load(object sender, EventArgs e) {
            try {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign LibraryPage: Page_Load Enter");
                HtmlMeta meta = new HtmlMeta();
                meta.HttpEquiv = "X-UA-Compatible";
                meta.Content = "IE=11";
                Page.Header.Controls.AddAt(0, meta);
                NameValueCollection qscoll = Request.QueryString;
                // The processed check runs before the SPContext webs are read, so the return trip
                // reads only the query string and the account's access point. The query string
                // collection has already decoded the URL.
                string isRequestProcessed = qscoll[Constants.REQUEST_PROCESSED_PARAM];
                string viewURL = qscoll[Constants.IFRAME_URL];

                if (!string.IsNullOrEmpty(isRequestProcessed)) {
                    if (viewURL != null && IsWebUrl(viewURL)) {
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign LibraryPage: Loading LibraryPage Url");
                        this.embededLibraryPage.Attributes["src"] = viewURL;
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign LibraryPage: Loaded LibraryPage Url ");
                    }
                    else {
                        AdobeSignDiagnosticsService.LogError("Unable to find LibraryPage url in query parameters of url");
                        SPUtility.TransferToErrorPage(AppUtils.GetLocalizedString("SESSION_EXPIRED",CultureInfo.CurrentUICulture.LCID));
                    }
                    // Returning keeps a processed request from creating a second template.
                    return;
                }

                rootWeb = SPContext.Current.Web.Site.RootWeb;
                currentSite = SPContext.Current.Web;

                GetLibraryDocumentAuthoringPage();

               
            }
            catch (ApiException apiException) {
                ExceptionUtility.handleException(apiException, true);
            }
            catch (Utils.ApplicationException ex) {
                ExceptionUtility.handleException(ex, true);
            }
            catch (System.Threading.ThreadAbortException) {
                // do nothing. This exception is thrown when SPLongOperation completes.
                AdobeSignDiagnosticsService.LogMessage("SPLongOperation completed for SendPage");

            }
            catch (Exception ex) {
                // The ThreadAbortException catch above must stay before this general one, or the
                // end of the long operation would be handled as an error.
                ExceptionUtility.handleException(ex, true);
            }
            finally {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign LibraryPage:Page_Load Exit");
            }
        }
        /// <summary>
        /// Accepts only absolute http or https URLs of the signing service's domain, the same check
        /// the send and manage pages make.
        /// </summary>
        private static bool IsWebUrl(string url) {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                && AppUtils.IsAdobeSignUrl(SPContext.Current.Web, uri);
        }

        private void GetLibraryDocumentAuthoringPage() {

            SPLongOperationExecutionParams longOperationParams = new SPLongOperationExecutionParams() {
                LeadingHtml = AppUtils.GetLocalizedString("LIBRARY_PAGE_LONG_OPERATION",CultureInfo.CurrentUICulture.LCID)
            };

            DoInSPLongOperationContext(longOperationParams, () => {
                // get list from which item is being opened
                SPList list = currentSite.Lists.GetList(new Guid(ListID), false);
                LibraryCreationInfo libraryCreationInfo = new LibraryCreationInfo();
                AdobeSignApiConfig apiConfig = AppUtils.BuildAdobeSignConfig(SPContext.Current.Web, UserEmail, this);
                LibraryDocumentCreationInfo libraryDocCreationInfo = new LibraryDocumentCreationInfo();
                
                // Every selected file goes into the one template, but the template is named after
                // the first item's file.
                libraryDocCreationInfo.FileInfos = AppUtils.UploadDocumentsToAdobeSign(currentSite, apiConfig, ListID, ItemsID, null);
                libraryDocCreationInfo.LibrarySharingMode = LibrarySharingMode.USER;
                libraryDocCreationInfo.LibraryTemplateTypes = new List<LibraryTemplateTypes>() { LibraryTemplateTypes.DOCUMENT};
                libraryDocCreationInfo.Name = ListUtils.GetDocumentLibraryFileName(currentSite, ListID, ItemsID[0]);
                InteractiveOptions interactiveOptions = AppUtils.BuildSendDocumentInteractiveOptions(false, true);
                
                libraryCreationInfo.LibraryDocumentCreationInfo = libraryDocCreationInfo;
                libraryCreationInfo.Options = interactiveOptions;

                LibraryDocumentsApi libraryDocumentsApi = new LibraryDocumentsApi();
                LibraryCreationResponse libraryCreationResponse = libraryDocumentsApi.CreateLibraryDocument(apiConfig, libraryCreationInfo);

                longOperationParams.RedirectUrl = String.Format("{0}/{1}", Constants.APPLICATION_FOLDER_RELATIVE_LAYOUT, Constants.LIBRARY_PAGE_NAME);
                // Only the processed flag and the encoded URL are passed; no tracking item or
                // external ID is created for a template.
                longOperationParams.QueryParameter = String.Format("{0}={1}&{2}={3}",
                    Constants.REQUEST_PROCESSED_PARAM, true, Constants.IFRAME_URL,
                    HttpUtility.UrlEncode(libraryCreationResponse.Url));
            }
            );
        }
    }
}
