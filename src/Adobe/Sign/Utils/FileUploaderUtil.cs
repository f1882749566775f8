/*
 * Downloads a finished agreement's signed PDF, and optionally its audit trail, from the signing
 * service and stores it in SharePoint. UploadSignedPDF picks the destination in this order: a
 * storage folder configured for the current site; otherwise, when the agreement came from a custom
 * list, attachments on the source list item; otherwise a "Signed Agreements" subfolder next to the
 * agreement's folder. Both storage paths build file names through GenerateFileName and record the
 * stored PDF's URL on the AgreementItem as SignedPDFUrl. The upload helpers log failures and
 * return an empty string instead of throwing.
 */
using Microsoft.SharePoint;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Web;
using System.Web.UI;
using Adobe.Sign.Utils;
using Adobe.SharePoint.List.Model;
using System.Text;
using Adobe.SharePoint.List.Manager;
using RestSharp.Extensions;
using System.Text.RegularExpressions;

namespace Adobe.Sign.Utils
{
    class FileUploaderUtil
    {
        /// <summary>
        /// Matches any character that is neither a word character nor a space; CleanAgreementName
        /// deletes every match, so slashes, dots, ampersands and other punctuation never reach a
        /// file name.
        /// </summary>
        private static readonly Regex trimmer = new Regex(@"[^\w ]");
        private static readonly string SIGNED_AGREEMENT_FOLDER = "Signed Agreements";
        private static readonly string AUDIT_TRAIL_FILENAME_SUFFIX = "-AuditTrail";
        /// <summary>
        /// Storage and account settings are read through managers built on rootWeb, while the files
        /// are written under currentWeb.
        /// </summary>
        public static void UploadSignedPDF(SPWeb rootWeb, SPWeb currentWeb, AdobeSignApiConfig adobeSignApiConfig, AgreementItem agreementItem)
        {
            // All SharePoint work runs inside an elevated-privileges delegate. AllowUnsafeUpdates
            // is switched on for the writes that follow and reset in the finally block, even when
            // a download or upload throws.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    currentWeb.AllowUnsafeUpdates = true;
                    SPFolder agreementStorageFolder = null;
                    AccountSettingManager accountSettingManager = new AccountSettingManager(rootWeb);
                    AccountSettingItem accountSetting = accountSettingManager.GetAccountSetting();
                    StorageSettingManager storageSettingManager = new StorageSettingManager(rootWeb);
                    // The storage setting is looked up by the current web's ID, so each subsite
                    // can point to its own folder.
                    StorageSettingItem storageSetting = storageSettingManager.GetStorageSetting(currentWeb.ID.ToString());
                    //If strage setting is not saved in the subsite, StorageSetting would be null
                    if (storageSetting != null && !string.IsNullOrEmpty(storageSetting.FolderURL))
                    {
                        agreementStorageFolder = GetFolderByUrl(currentWeb, storageSetting.FolderURL);
                        // A configured URL that no longer resolves to an existing folder counts as
                        // not configured, so the code falls through to the default destinations
                        // instead of failing.
                        if (agreementStorageFolder == null || !agreementStorageFolder.Exists)
                        {
                            agreementStorageFolder = null;
                        }
                    }
                    // Custom-list agreements without a usable configured folder go to the
                    // originating list item as attachments; document-library agreements never take
                    // this branch.
                    if (agreementItem.IsSourceCustomList && agreementStorageFolder == null)
                    {
                        AttachAgreementToList(currentWeb, adobeSignApiConfig, agreementItem, accountSetting.DownloadAuditTrail);
                    }
                    else
                    {
                        if (agreementStorageFolder == null)
                        {
                            // Default destination is a "Signed Agreements" subfolder inside the
                            // folder recorded in AgreementFolder, reused if it already exists. If
                            // that parent is missing, the folder stays null and
                            // UploadAgreementToFolder only logs an error.
                            SPFolder agreementParentFolder = GetFolderByUrl(currentWeb, agreementItem.AgreementFolder);
                            if (agreementParentFolder != null && agreementParentFolder.Exists)
                            {
                                agreementStorageFolder = CreateFolder(agreementParentFolder, SIGNED_AGREEMENT_FOLDER);
                            }
                        }
                        UploadAgreementToFolder(currentWeb, adobeSignApiConfig, agreementItem, agreementStorageFolder, accountSetting.DownloadAuditTrail);

                    }
                }
                finally
                {
                    currentWeb.AllowUnsafeUpdates = false;
                }
            }
            );

        }

        /// <summary>
        /// Finds the list by GUID and the item by numeric ID, logging and stopping if either is
        /// missing. It then downloads the combined PDF and, when attachAuditTrail is true, the
        /// audit trail, and attaches both to the same item.
        /// </summary>
        private static void AttachAgreementToList(SPWeb currentWeb, AdobeSignApiConfig adobeSignApiConfig, AgreementItem agreementItem, bool attachAuditTrail)
        {
            SPList targetList = null;
            try
            {
                // GetList raises SPException for an unknown GUID; catching it leaves targetList
                // null, and the else branch below logs the failure.
                targetList = currentWeb.Lists.GetList(new Guid(agreementItem.ListId), false);
            }
            catch (SPException)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("List Id {0} doesn't exists", agreementItem.ListId));
            }
            if (targetList != null)
            {
                SPListItem listItem = null;
                try
                {
                    // ListItemId must parse as an integer; GetItemById reports a missing item with
                    // ArgumentException, which is logged and leaves listItem null.
                    listItem = targetList.GetItemById(int.Parse(agreementItem.ListItemId));
                }
                catch (ArgumentException)
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Item Id {0} doesn't exists in list {1}", agreementItem.ListItemId, agreementItem.ListId));
                }
                if (listItem != null)
                {
                    AgreementsApi agreementsApi = new AgreementsApi();
                    MemoryStream agreementPDF = agreementsApi.GetAgreementCombinedDocument(adobeSignApiConfig, agreementItem.AgreementId, true, false);
                    // The item's full URL is built only so that GenerateFileName can shorten the
                    // agreement name to fit the overall URL length limit.
                    string listItemURL = currentWeb.Url + "/" + listItem.Url;
                    string filePath = UploadFileToListItem(listItem, GenerateFileName(agreementItem, listItemURL, null), agreementPDF);
                    // Only the PDF's URL is recorded on the agreement, and only when the attachment
                    // was stored; the audit trail attachment's URL is not kept.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        agreementItem.SignedPDFUrl = currentWeb.Url + "/" + filePath;
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully attached agreement pdf of {0} to list {1}", agreementItem.AgreementName, agreementItem.ListId));
                    }
                    if (attachAuditTrail)
                    {
                        MemoryStream agreementAuditTrail = agreementsApi.GetAgreementAuditTrail(adobeSignApiConfig, agreementItem.AgreementId);
                        if (!string.IsNullOrEmpty(UploadFileToListItem(listItem, GenerateFileName(agreementItem, listItemURL, AUDIT_TRAIL_FILENAME_SUFFIX), agreementAuditTrail)))
                        {
                            AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully attached audit trail of  {0} to list {1}", agreementItem.AgreementName, agreementItem.ListId));
                        }
                    }
                }
            }
            else
            {
                AdobeSignDiagnosticsService.LogError(string.Format("List {0} doesn't exist, unable to attach agreement {1}", agreementItem.ListId, agreementItem.AgreementName));
            }
        }

        /// <summary>
        /// Same sequence as AttachAgreementToList, but stores real files in storageFolder. A null
        /// or missing folder only produces a log entry and leaves SignedPDFUrl unchanged.
        /// </summary>
        private static void UploadAgreementToFolder(SPWeb currentWeb, AdobeSignApiConfig adobeSignApiConfig, AgreementItem agreementItem, SPFolder storageFolder, bool attachAuditTrail)
        {
            AgreementsApi agreementsApi = new AgreementsApi();
            if (storageFolder != null && storageFolder.Exists)
            {
                MemoryStream agreementPDF = agreementsApi.GetAgreementCombinedDocument(adobeSignApiConfig, agreementItem.AgreementId, true, false);
                // The folder's full URL is used only for the length calculation in
                // GenerateFileName.
                string agreementStorageFolderURL = currentWeb.Url + "/" + storageFolder.Url;
                string filePath = UploadFileToFolder(storageFolder, GenerateFileName(agreementItem, agreementStorageFolderURL, null), agreementPDF);
                // A failed upload returns an empty path, which was logged and leaves SignedPDFUrl
                // unchanged.
                if (!string.IsNullOrEmpty(filePath))
                {
                    agreementItem.SignedPDFUrl = currentWeb.Url + "/" + filePath;
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully uploaded agreement pdf of {0} to folder {1}", agreementItem.AgreementName, storageFolder.Url));
                }
                if (attachAuditTrail)
                {
                    MemoryStream agreementAuditTrail = agreementsApi.GetAgreementAuditTrail(adobeSignApiConfig, agreementItem.AgreementId);
                    if (!string.IsNullOrEmpty(UploadFileToFolder(storageFolder, GenerateFileName(agreementItem, agreementStorageFolderURL, AUDIT_TRAIL_FILENAME_SUFFIX), agreementAuditTrail)))
                    {
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully uploaded audit trail of  {0} to folder {1}", agreementItem.AgreementName, storageFolder.Url));
                    }
                }
            }
            else
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Folder {0} doesn't exist, unable to attach agreement {1}", storageFolder != null ? storageFolder.Url : "null", agreementItem.AgreementName));
            }
        }

        /// <summary>
        /// Callers check Exists on the result as well as null, because GetFolder can return a
        /// folder object for a path that does not exist.
        /// </summary>
        public static SPFolder GetFolderByUrl(SPWeb spweb, string folderURL)
        {
            return spweb.GetFolder(folderURL);
        }

        /// <summary>
        /// Returns the named subfolder if it is present and creates it otherwise. A missing name
        /// makes the collection indexer throw, and that exception triggers creation, so any other
        /// lookup failure also leads to an Add attempt.
        /// </summary>
        public static SPFolder CreateFolder(SPFolder parentFolder, string folderName)
        {
            SPFolder result;
            try
            {
                result = parentFolder.SubFolders[folderName];
            }
            catch
            {
                result = parentFolder.SubFolders.Add(folderName);
            }
            return result;
        }

        /// <summary>
        /// Adds the stream as a file with overwrite set to true, so an existing file of the same
        /// name is replaced. Returns the file's URL relative to its web, or an empty string when
        /// the folder is missing or the upload fails; errors are logged, not rethrown.
        /// </summary>
        public static string UploadFileToFolder(SPFolder parentFolder, string fileName, MemoryStream stream)
        {
            string fileURL = string.Empty;
            if (parentFolder != null && parentFolder.Exists)
            {
                try
                {
                    SPFile spFile = parentFolder.Files.Add(fileName, stream, true);
                    spFile.Update();
                    fileURL = spFile.Url;
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Unable to upload document {0} at location {1} {2}", fileName, parentFolder.Name, ex.Message));
                }
            }
            return fileURL;
        }

        /// <summary>
        /// Attaches the stream's whole content as bytes with AddNow, which commits the attachment
        /// without a separate item update. Returns the string AddNow gives back, or an empty string
        /// for a null item or a failed upload.
        /// </summary>
        public static string UploadFileToListItem(SPListItem listItem, string fileName, MemoryStream stream)
        {
            string fileURL = string.Empty;
            if (listItem != null)
            {
                try
                {
                    fileURL = listItem.Attachments.AddNow(fileName, stream.ToArray());
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Unable to upload document {0} at listItem {1} {2}", fileName, listItem.Name, ex.Message));
                }
            }
            return fileURL;
        }


        /// <summary>
        /// Builds "&lt;name&gt;&lt;DisplayDate&gt; &lt;milliseconds since
        /// midnight&gt;&lt;suffix&gt;.pdf". The tail after the name is built first, and the name
        /// gets whatever room is left. Example: at 12:34:56.123 the tail is "&lt;DisplayDate&gt;
        /// 45296123-AuditTrail.pdf"; if 30 characters of room remain, the cleaned name is cut to 30
        /// characters. With no room left, the name is dropped and only the tail is returned.
        /// </summary>
        public static string GenerateFileName(AgreementItem agreementItem, string folderURL, string suffix)
        {
            StringBuilder fileName = new StringBuilder("");
            // Milliseconds of the time of day stay below 86,400,000, so the int cast cannot
            // overflow; the suffix goes before ".pdf" so both files keep the same extension.
            fileName.Append(string.Format("{0} {1}{2}.pdf", agreementItem.DisplayDate, (int)DateTime.Now.TimeOfDay.TotalMilliseconds, suffix != null ? suffix : string.Empty));
            int allowedNameSize = ApiConfiguration.MAX_FILE_URL_LENGTH - (folderURL != null ? folderURL.Length : 0) - fileName.Length;
            //check if name is complies with the maximum file name limit in sharepoint
            if (allowedNameSize > ApiConfiguration.MAX_FILE_NAME_LENGTH - fileName.Length)
            {
                allowedNameSize = ApiConfiguration.MAX_FILE_NAME_LENGTH - fileName.Length;
            }
            string agreementName = CleanAgreementName(agreementItem.AgreementName);
            // A name that fits is used whole and a longer one is truncated; no separator is added
            // between the name and DisplayDate.
            if (agreementName.Length <= allowedNameSize)
            {
                fileName.Insert(0, agreementName);
            }
            else if (allowedNameSize > 0)
            {
                fileName.Insert(0, agreementName.Substring(0, allowedNameSize));
            }
            return fileName.ToString();
        }

        /// <summary>
        /// HTML entities are decoded first, so "&amp;amp;" becomes "&amp;" and is then removed
        /// instead of leaving "amp" behind. Example: "R&amp;amp;D Plan (v2).docx" decodes to
        /// "R&amp;D Plan (v2).docx" and is reduced to "RD Plan v2docx", then trimmed at both ends.
        /// </summary>
        private static string CleanAgreementName(string agreementName)
        {
            agreementName = RestSharp.Extensions.MonoHttp.HttpUtility.HtmlDecode(agreementName);
            return trimmer.Replace(agreementName, "").Trim();
        }
    }
}
