/*
 * Starts an electronic-signature send for a selected document library file or custom list item,
 * then shows the signing service's send page in an embedded frame. Page_Load runs twice for each
 * send. On the first request it checks the selection, loads the user's personal setting, uploads
 * the document and creates the agreement inside a long operation. It then saves a draft tracking
 * item and sets a redirect back to this page carrying the processed flag, the agreement URL and a
 * new external ID. On the second request it sees that flag, checks the URL and makes it the frame
 * source. For custom lists, doCustomListDocProcessing first reads a remembered document selection
 * into DocumentRelativeURL.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;
using Adobe.SharePoint.List.Manager;
using Adobe.Sign.Utils;
using Adobe.SharePoint.List.Model;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Utils;
using System.Globalization;
using Adobe.Sign.Logging;
using Adobe.Sign.Filters;
using static Adobe.Sign.Utils.SPLongOperationUtils;
using Adobe.Sign.Api.Model;
using Utils = Adobe.Sign.Utils;

namespace SharepointOnpremSolution.Layouts.SharepointOnpremSolution {
    /// <summary>
    /// ListID, ItemsID, IsDocumentLibrary, ISRequestProcessed, ISDocumentSelected and UserEmail are
    /// inherited from ListItemActionFilter and carry the selection and request state used
    /// throughout.
    /// </summary>
    public class SendPage : ListItemActionFilter {
        /// <summary>
        /// Frame whose src is set to the agreement send URL, only on the processed request.
        /// </summary>
        protected HtmlGenericControl embededSendPage;
        /// <summary>
        /// Root web of the site collection; the personal setting, remember-selection and agreement
        /// tracking stores are all reached through it, while currentSite is the web the request
        /// runs in.
        /// </summary>
        private SPWeb rootWeb;
        protected SPWeb currentSite;
        /// <summary>
        /// Id of the remembered-selection item found by setDocumentForCustomList, used to delete
        /// that item when remembering is off; stays 0 if no selection was found.
        /// </summary>
        protected int currentUserSavedDocumentItemId;

        /// <summary>
        /// Decoded from the query string on the processed request and only checked for presence.
        /// </summary>
        protected String ExternalID { get; set; }
        protected String SendPageURL { get; set; }
        protected string AdobeSignSubDomain { get; set; }
        /// <summary>
        /// Merge field name to default value pairs for the first selected item; null means no merge
        /// mapping applies, and a non-null map makes a multi-item send fail.
        /// </summary>
        protected Dictionary<string, string> MergeMappingInfo { get; set; }
        protected PersonalSettingItem personalSetting { get; set; }
        /// <summary>
        /// Server-relative URL of the document to send for a custom list item; set to an empty
        /// string when no remembered selection exists.
        /// </summary>
        protected string DocumentRelativeURL { get; set; }

        protected void Page_Load(object sender, EventArgs e) {
            try {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign SendPage: Page_Load Enter");
                // Inserted at index 0 so the IE=11 compatibility tag comes before all other head
                // content.
                HtmlMeta meta = new HtmlMeta();
                meta.HttpEquiv = "X-UA-Compatible";
                meta.Content = "IE=11";
                Page.Header.Controls.AddAt(0, meta);
                rootWeb = SPContext.Current.Web.Site.RootWeb;
                currentSite = SPContext.Current.Web;

                // Custom lists may send only one item, while document libraries may put several
                // files into one agreement.
                if (IsDocumentLibrary == false && ItemsID != null && ItemsID.Length > 1) {
                    throw new Utils.ApplicationException(ApplicationExceptionCode.UNSUPPORTED_MUTIPLE_LIST_ITEMS);
                }


                // Get the latest personal setting
                SetPersonalSettingItem();
                
                // Needs personalSetting, which is loaded just above. On the first custom-list
                // request, doCustomListDocProcessing resolves the document and returns true when
                // the page should stop here without sending, for example when nothing is
                // remembered or remembering is off.
                if (IsDocumentLibrary == false && string.IsNullOrEmpty(this.ISRequestProcessed) && doCustomListDocProcessing()) {
                    return;
                }

                //If request processed then send back the URL
                if (string.IsNullOrEmpty(this.ISRequestProcessed) == false) {
                    //Read the Send Page URL from the query string
                    NameValueCollection qscoll = Request.QueryString;
                    // Only reached on the redirect back from GetAgreementSendPage, which
                    // URL-encoded both values once; the query string collection has already
                    // decoded the URL.
                    SendPageURL = qscoll[Constants.IFRAME_URL];

                    //Decode the External URL from the query string
                    ExternalID = HttpUtility.UrlDecode(qscoll[Constants.EXTERNAL_ID]);

                    //Check If both the Send Page URL and External Id is present
                    if (this.SendPageURL != null && this.ExternalID != null && IsWebUrl(this.SendPageURL)) {
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign SendPage: Loading SendPage Url");
                        // Only an absolute http or https URL of the signing service's domain reaches
                        // the frame; a missing external ID or any other URL goes to the
                        // session-expired error page instead.
                        this.embededSendPage.Attributes["src"] = SendPageURL;
                        // Subdomain of the send URL's host, kept in a protected property.
                        AdobeSignSubDomain = AppUtils.GetSubDomain(new Uri(this.SendPageURL));
                        AdobeSignDiagnosticsService.LogMessage("Adobe Sign SendPage: Loaded SendPage Url");
                    }
                    else {
                        AdobeSignDiagnosticsService.LogError("Unable to find send page url and external id in query parameters of url");
                        SPUtility.TransferToErrorPage(AppUtils.GetLocalizedString("SESSION_EXPIRED", CultureInfo.CurrentUICulture.LCID));
                    }

                    // Returning here keeps the processed request from starting a second send.
                    return;
                }

                if(IsDocumentLibrary) {
                    // Uses the first selected item's folder only; the length limit is enforced
                    // before anything is uploaded.
                    string folderURL = AppUtils.getItemFolderURL(currentSite, ListID, ItemsID[0]);
                    if(folderURL.Length > ApiConfiguration.MAX_FOLDER_URL_LENGTH) {
                     AdobeSignDiagnosticsService.LogError(string.Format(" Folder URL must be within 128 characters limit. {0}" , folderURL));
                        throw new Utils.ApplicationException(ApplicationExceptionCode.FOLDER_URL_LENGTH_LIMIT_EXCEEDED);
                    }
                }

                // The mapping is looked up for the first item only, which is why a mapped send
                // with several items is rejected just below.
                MergeMappingInfo = ListUtils.GetMergeMappingDictionary(rootWeb, currentSite, ListID, ItemsID[0]);
                if (MergeMappingInfo != null && ItemsID.Length > 1) {
                    throw new Utils.ApplicationException(ApplicationExceptionCode.UNSUPPORTED_MUTIPLE_DOCUMENT_SEND);
                }

                GetAgreementSendPage();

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
                // This catch comes after the specific ones, and the ThreadAbortException catch
                // must stay before it, or the end of the long operation would be reported as an
                // error.
                ExceptionUtility.handleException(ex, true);
            }
            finally {
                AdobeSignDiagnosticsService.LogMessage("Adobe Sign SendPage:Page_Load Exit");
            }
        }
        private void GetAgreementSendPage() {

            // The lambda sets RedirectUrl and QueryParameter on this same instance once the
            // agreement exists; that is how the return trip to this page gets its target.
            SPLongOperationExecutionParams longOperationParams = new SPLongOperationExecutionParams() {
                LeadingHtml = AppUtils.GetLocalizedString("SEND_PAGE_LONG_OPERATION",CultureInfo.CurrentUICulture.LCID)
            };

            DoInSPLongOperationContext(longOperationParams, () => {
                // get list from which item is being opened
                SPList list = currentSite.Lists.GetList(new Guid(ListID), false);

                DocumentCreationInfo documentCreationInfo = new DocumentCreationInfo();
                // The agreement name and message default to the values in the user's personal
                // setting.
                documentCreationInfo.Name = personalSetting.AgreementName;
                documentCreationInfo.Message = personalSetting.AgreementMessage;
                // A new GUID for each send ties the agreement to the draft tracking item saved
                // below and is carried back in the redirect query.
                SetExternalID(documentCreationInfo);
                SetMergeMappingFields(documentCreationInfo);

                // Built from the current web and the user's email, and shared by the upload and
                // the create call.
                AdobeSignApiConfig apiConfig = AppUtils.BuildAdobeSignConfig(SPContext.Current.Web, UserEmail, this);

                if (IsDocumentLibrary) {
                    // Every selected file is uploaded into the one agreement.
                    documentCreationInfo.FileInfos = AppUtils.UploadDocumentsToAdobeSign(currentSite, apiConfig, ListID, ItemsID, null);
                }else  {
                    // For Custom list
                    // It indicates that document has to be taken from specified sharepoint location
                    if(personalSetting.DocumentFromSharepointForList) {
                        if(String.IsNullOrEmpty(DocumentRelativeURL))
                            throw new Utils.ApplicationException(ApplicationExceptionCode.INVALID_SERVER_RELATIVE_DOC_URL);

                        documentCreationInfo.FileInfos = AppUtils.UploadDocumentsToAdobeSign(currentSite, apiConfig, null, null, DocumentRelativeURL);
                    }
                }
                AgreementCreationInfo agreementCreationInfo = new AgreementCreationInfo();
                InteractiveOptions interactiveOptions = AppUtils.BuildSendDocumentInteractiveOptions(true, false);

                agreementCreationInfo.DocumentCreationInfo = documentCreationInfo;
                agreementCreationInfo.Options = interactiveOptions;

                AgreementsApi agreementsApi = new AgreementsApi();
                // The response URL is the interactive send page that the processed request later
                // embeds.
                AgreementCreationResponse agreementCreationResponse = agreementsApi.CreateAgreement(apiConfig, agreementCreationInfo);

                // Runs only after CreateAgreement returns, so a failed create leaves no draft
                // tracking item.
                PersistAgreementDetailsToList(documentCreationInfo);

                longOperationParams.RedirectUrl = String.Format("{0}/{1}", Constants.APPLICATION_FOLDER_RELATIVE_LAYOUT, Constants.SEND_PAGE_NAME);
                // Produces REQUEST_PROCESSED_PARAM=True&IFRAME_URL=<encoded
                // url>&EXTERNAL_ID=<encoded guid>; the bool formats as True, and encoding keeps
                // any & or = inside the values from splitting the query.
                longOperationParams.QueryParameter = String.Format("{0}={1}&{2}={3}&{4}={5}",
                      Constants.REQUEST_PROCESSED_PARAM, true, Constants.IFRAME_URL,
                      HttpUtility.UrlEncode(agreementCreationResponse.Url), Constants.EXTERNAL_ID,
                      HttpUtility.UrlEncode(documentCreationInfo.ExternalId.Id));
            }
             );
        }
        private static bool IsWebUrl(string url) {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                && AppUtils.IsAdobeSignUrl(SPContext.Current.Web, uri);
        }

        /// <summary>
        /// Copies each mapping pair into a MergeFieldInfo, with the key as FieldName and the value
        /// as DefaultValue; a null map leaves MergeFieldInfo unset on the document.
        /// </summary>
        private void SetMergeMappingFields(DocumentCreationInfo documentCreationInfo) {
            if (MergeMappingInfo == null) {
                return;
            }
            List<MergeFieldInfo> mergeFields = new List<MergeFieldInfo>();
            foreach (KeyValuePair<String, String> entry in MergeMappingInfo) {
                MergeFieldInfo mergeFieldInfo = new MergeFieldInfo();
                mergeFieldInfo.FieldName = entry.Key;
                mergeFieldInfo.DefaultValue = entry.Value;
                mergeFields.Add(mergeFieldInfo);
            }
            documentCreationInfo.MergeFieldInfo = mergeFields;
        }

        private void SetPersonalSettingItem() {
        
            // get personal setting 
            PersonalSettingManager manager = new PersonalSettingManager(rootWeb);
            // Looked up by login name in the root web; the send reads the agreement name, the
            // message and the custom-list document options from this item.
            personalSetting = manager.GetPersonalSetting(rootWeb.CurrentUser.LoginName);
        }

        private void SetExternalID(DocumentCreationInfo documentCreationInfo) {
            // Create External ID
            ExternalId externalID = new ExternalId();
            externalID.Id = Guid.NewGuid().ToString();
            documentCreationInfo.ExternalId = externalID;
        }

        /// <summary>
        /// Creates the draft tracking record in the root web, keyed by the same external ID the
        /// agreement carries. Several item IDs are joined with commas, so items 3 and 7 give
        /// ListItemId "3,7", and the generated unique IDs are joined the same way.
        /// </summary>
        private void PersistAgreementDetailsToList(DocumentCreationInfo documentCreationInfo) {
            AgreementItem item = new AgreementItem();
            item.ExternalId = documentCreationInfo.ExternalId.Id;
            item.Sender = UserEmail;
            item.Status = UserAgreementStatusType.DRAFT.ToString();
            item.ListId = this.ListID;
            item.ListItemId = String.Join(",",ItemsID);
            item.ListItemGuid = String.Join(",",ListUtils.GenerateUniqueItemID(ItemsID));
            item.IsSourceCustomList = !IsDocumentLibrary;
            item.IsStatusFinal = false;
            // The ID of the web the send started from, not of the root web.
            item.SiteId = currentSite.ID.ToString(); 

            if (IsDocumentLibrary) {
                // Only the first item's folder is recorded; custom-list records leave
                // AgreementFolder unset.
                item.AgreementFolder = ListUtils.GetDocumentLibraryFileFolder(currentSite, ListID, ItemsID[0]);
            }
            
            // Persist the all the connection id to which document is going to send
            AgreementManager manager = new AgreementManager(rootWeb);
            manager.SaveAgreement(item);
        }

        /// <summary>
        /// Returns true when Page_Load should stop before sending. If no document was just selected
        /// and list sends take a SharePoint document, it loads the remembered selection and stops
        /// when remembering is off or nothing was found. If a document was just selected, it loads
        /// that selection, deletes the saved item when remembering is off, and always lets the send
        /// continue.
        /// </summary>
        private bool doCustomListDocProcessing() {
            bool isReturn = false;

            //if user click on send button from display/edit form, the doc will be send from event receiver
            if (string.IsNullOrEmpty(ISDocumentSelected)) {
                
                if (personalSetting.DocumentFromSharepointForList) {
                    setDocumentForCustomList();
                    
                    if (personalSetting.RememberDocumentSelectionForList == false || string.IsNullOrEmpty(DocumentRelativeURL)) {
                        isReturn = true;
                    }
                }
            }else {
                
                setDocumentForCustomList();
                
                if (personalSetting.RememberDocumentSelectionForList == false) {
                    
                    SPList rememberSelectionList = rootWeb.Lists.TryGetList(Constants.REMEMBER_SELECTION_LIST_NAME);
                    if (rememberSelectionList != null) {
                        // Deletes by the Id captured in setDocumentForCustomList, so the selection
                        // is used once and then removed.
                        rememberSelectionList.GetItemById(currentUserSavedDocumentItemId).Delete();
                        rememberSelectionList.Update();
                    }
                }
            }

            return isReturn;
        }

        /// <summary>
        /// Reads the user's remembered document for this list by login name and list ID; when no
        /// entry exists, DocumentRelativeURL becomes empty, and a later custom-list send with
        /// SharePoint documents then throws INVALID_SERVER_RELATIVE_DOC_URL.
        /// </summary>
        private void setDocumentForCustomList() {
            
            RememberSelectionManager manager = new RememberSelectionManager(rootWeb);
            RememberSelectionItem rememberSelectionItem = manager.GetRememberSelection(rootWeb.CurrentUser.LoginName, ListID);

            if (rememberSelectionItem != null) {
                AdobeSignDiagnosticsService.LogMessage(string.Format("Selected document {0} for upload", rememberSelectionItem.DocumentRelativeURL));
                this.DocumentRelativeURL = rememberSelectionItem.DocumentRelativeURL;
                currentUserSavedDocumentItemId = rememberSelectionItem.Id;
            }
            else {
                this.DocumentRelativeURL = string.Empty;
            }
        }
    }
}
