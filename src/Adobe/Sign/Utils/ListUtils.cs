/*
 * Static helpers around SharePoint lists for the signing add-in. They parse and check the
 * comma-separated item IDs a request carries, check that a selected item is a document within the
 * size limit, and read its file name and folder. Merge mapping copies configured list columns into
 * a dictionary keyed by agreement field before sending. Data mapping writes agreement field values
 * back into list columns afterwards. Both read their column pairings from mapping entries stored
 * on the root web and keyed by list ID. RemoveAllAdobeSignList deletes the add-in's own lists by
 * title.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api;
using System.Web;
using Adobe.Sign.Logging;
using SharepointOnpremSolution.src.Adobe.SharePoint.List.Manager;
using SharepointOnpremSolution.src.Adobe.SharePoint.List.Model;

namespace Adobe.Sign.Utils
{
    internal class ListUtils
    {

        /// <summary>
        /// Accepts one or more digit runs, each optionally padded with whitespace and followed by a
        /// comma, such as "3, 5,7" or "3,5,". Empty entries like "3,,5" and any sign or letter fail
        /// the match. Every comma must be followed by a digit run or end the text, so each
        /// character can be matched only one way and a failing text fails in linear time.
        /// </summary>
        private static Regex itemIDRegEx = new Regex(@"^\s*\d+\s*(,\s*\d+\s*)*,?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns true only when both arguments are non-empty, the ID text matches itemIDRegEx and
        /// every entry converts to int. itemIDs is replaced with a new array before parsing, so
        /// a false result after that point can leave it partly filled.
        /// </summary>
        public static bool validateListAndItemID(string listID ,string strItemsID, ref int[] itemIDs)
        {
            if (string.IsNullOrEmpty(listID) || string.IsNullOrEmpty(strItemsID) || !itemIDRegEx.IsMatch(strItemsID))
                return false;
            // A trailing comma passes the regex but leaves an empty last entry, which
            // Convert.ToInt32 rejects, so "3,5," returns false; a digit run too large for int
            // fails the same way.
            string[] itemIDStrings = strItemsID.Split(',');

                        int index = 0;
            itemIDs = new int[itemIDStrings.Length];
            foreach (string s in itemIDStrings)
            {              
                try
                {
                    itemIDs[index++] = Convert.ToInt32(s.Trim());
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Throws the add-in's ApplicationException instead of returning a result, so the matching
        /// ExceptionUtility.handleException overload can turn it into a localized message. Items
        /// without a File count as an invalid selection. File.Length, in bytes, is compared with
        /// MAX_FILE_SIZE_FOR_SEND, and a file exactly at the limit is accepted.
        /// </summary>
        public static void validateDocumentLibraryFileInfo(SPListItem spListItem)
        {
            if (spListItem == null || spListItem.File == null)
            {
                AdobeSignDiagnosticsService.LogError("Invalid Sharepoint File passed");
                throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SELECTED);
            }
            if (spListItem.File.Length > ApiConfiguration.MAX_FILE_SIZE_FOR_SEND)
            {
                AdobeSignDiagnosticsService.LogError(String.Format("SharePoint document size is too large. Actual File Size= {0} B", spListItem.File.Length));
                throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SIZE);
            }
        }

        /// <summary>
        /// Returns the server-relative URL of the folder holding the document, such as "/Shared
        /// Documents/Contracts"; an item without a file raises INVALID_DOCUMENT_SELECTED.
        /// </summary>
        public static string GetDocumentLibraryFileFolder(SPWeb web, string ListID, int ItemID)
        {
            SPListItem spListItem = web.Lists.GetList(new Guid(ListID), false).GetItemById(ItemID);
            if (spListItem == null || spListItem.File == null)
            {
                AdobeSignDiagnosticsService.LogError("Invalid Sharepoint File passed");
                throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SELECTED);
            }
            return spListItem.File.ParentFolder.ServerRelativeUrl;
        }

        /// <summary>
        /// Same lookup as GetDocumentLibraryFileFolder, but returns the file's name including its
        /// extension.
        /// </summary>
        public static string GetDocumentLibraryFileName(SPWeb web, string ListID, int ItemID)
        {
            SPListItem spListItem = web.Lists.GetList(new Guid(ListID), false).GetItemById(ItemID);
            if (spListItem == null || spListItem.File == null)
            {
                AdobeSignDiagnosticsService.LogError("Invalid Sharepoint File passed");
                throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SELECTED);
            }
            return spListItem.File.Name;
        }
        /// <summary>
        /// Wraps each ID in dashes, so [3, 15] gives "-3-" and "-15-"; with these delimiters "-3-"
        /// cannot occur inside "-13-" or "-31-" when the strings are searched.
        /// </summary>
        public static List<string> GenerateUniqueItemID(int[] itemIDs)
        {
            List<string> uniqueItemIDs = new List<string>();
            foreach (int i in itemIDs)
            {
                uniqueItemIDs.Add(string.Format("-{0}-",i));
            }
            return uniqueItemIDs;
        }

        /// <summary>
        /// Looks the list up by title with TryGetList, which returns null instead of throwing when
        /// the list is absent, and then deletes it by ID. Returns true only after a deletion; a
        /// missing list, a null web or an empty name is logged and returns false.
        /// </summary>
        public static bool RemoveListFromSiteCollection(SPWeb web, string listName)
        {
            bool isRemoved = false;
            if (!string.IsNullOrEmpty(listName) && web != null)
            {
                SPList list = web.Lists.TryGetList(listName);
                if (list != null)
                {
                    web.Lists.Delete(list.ID);
                    isRemoved = true;
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("List doesn't exists {0}", listName));
                }
            }
            else
            {
                AdobeSignDiagnosticsService.LogError(string.Format("RemoveListFromSiteCollection: Invalid Arguments"));
            }
            return isRemoved;
        }

        /// <summary>
        /// Tries each of the add-in's lists in turn, each inside its own try block, so one failure
        /// does not stop the rest. A missing list is logged twice, once by
        /// RemoveListFromSiteCollection and once here, and nothing is reported back to the caller.
        /// </summary>
        public static void RemoveAllAdobeSignList(SPWeb web)
        {
            String[] lists = { Constants.ACCOUNT_SETTING_LIST_NAME, Constants.DATA_MAPPING_LIST_NAME, Constants.MERGE_MAPPING_LIST_NAME, Constants.AGREEMENT_LIST_NAME, Constants.PERSONAL_SETTING_LIST_NAME, Constants.USER_INFO_LIST_NAME, Constants.STORAGE_LIST_NAME, Constants.REMEMBER_SELECTION_LIST_NAME };
            for (int i = 0; i < lists.Length; i++)
            {
                try
                {
                    if (RemoveListFromSiteCollection(web, lists[i]))
                    {
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully deleted list {0}", lists[i]));
                    }
                    else
                    {
                        AdobeSignDiagnosticsService.LogError(string.Format("Unable to delete list {0}",lists[i]));
                    }
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in deleting list {0}, exception message {1} ", lists[i], ex.Message));
                }
            }
        }

        /*
         * Process for the Merge Mapping list and return the mapped values
        */
        public static Dictionary<string, string> GetMergeMappingDictionary(SPWeb rootWeb, SPWeb currentWeb, string listId, int itemId)
        {
            // The mapping entry is read from rootWeb, while the item itself is read from
            // currentWeb.
            MergeMappingItem mergeMappingItem = GetMergeMappingEntry(rootWeb, listId);
            if (mergeMappingItem == null || mergeMappingItem.ListColumnFields == null || mergeMappingItem.AgreementFields == null)
            {
                //Merge Mapping list does not contain entry or no configuration is done
                return null;
            }
            // ListColumnFields and AgreementFields are parallel comma-separated lists matched by
            // position, so "Title, Amount" with "name,amt" pairs Title with name and Amount with
            // amt; names are trimmed where they are used.
            string[] listColumnFields = mergeMappingItem.ListColumnFields.Split(',');
            string[] agreementFields = mergeMappingItem.AgreementFields.Split(',');
            // Unequal counts leave the pairing by position undefined, so the method logs the
            // problem and returns null.
            if (listColumnFields.Length != agreementFields.Length)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Mismatch error in number of ListColumnFields and agreementFields of {0} list",Constants.MERGE_MAPPING_LIST_NAME));
                return null;
            }
            Dictionary<string, string> dictionary = null;
            try
            {
                // Only the mapped columns are loaded. If the list or item lookup throws, the
                // handlers below catch it before dictionary is assigned, so the method returns
                // null.
                SPListItem listItem = currentWeb.Lists.GetList(new Guid(listId), false).GetItemByIdSelectedFields(itemId, Array.ConvertAll(listColumnFields, field => field.Trim()));
                dictionary = new Dictionary<string, string>();
                for (int i = 0; i < agreementFields.Length; i++)
                {
                    try
                    {
                        // Keys are agreement field names and values are the column text; if an
                        // agreement field appears twice, the later column wins. An empty column
                        // makes ToString throw, which is caught here, so that field is skipped and
                        // the others still load.
                        dictionary[agreementFields[i].Trim()] = listItem[listColumnFields[i].Trim()].ToString();
                    }
                    catch (Exception ex)
                    {
                        AdobeSignDiagnosticsService.LogError(string.Format("Error ocurred in fetching fields of list id {0} item id {1}  {2}", listId, itemId, ex.Message));
                    }
                }
            }
            catch (SPException)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("List Id {0} doesn't exists", listId));
            }
            catch (ArgumentException ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Item with item id {0} of list id {1} doesn't exist {2}", itemId, listId, ex.Message));
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error ocurred in fetching fields of list id {0} item id {1}  {2}", listId, itemId, ex.Message));
            }
            return dictionary;
        }

        public static MergeMappingItem GetMergeMappingEntry(SPWeb rootWeb, string listId)
        {
            MergeMappingManager mergeMappingManager = new MergeMappingManager(rootWeb);
            // Returns whatever MergeMappingManager holds for this list ID; a null result means no
            // mapping, and GetMergeMappingDictionary checks for it.
            return mergeMappingManager.GetMergeMappingItem(listId);
        }

        // Update the configured columns with entity data
        public static void UpdateDataMapping(SPWeb rootWeb, SPWeb web, string listId, string itemId, AdobeSignApiConfig adobeSignConfig, string agreementId)
        {
            // Works in the opposite direction from merge mapping: values read from the agreement
            // on the service are written into list columns. A missing entry or an unset field list
            // means the list has no data mapping, and the method returns without doing anything.
            DataMappingItem dataMappingItem = GetDataMappingEntry(rootWeb, listId);
            if (dataMappingItem == null || dataMappingItem.ListColumnFields == null || dataMappingItem.AgreementFields == null)
            {
                //no data mapping list is configured
                return;
            }
            string[] listColumnFields = dataMappingItem.ListColumnFields.Split(',');
            string[] agreementFields = dataMappingItem.AgreementFields.Split(',');

            if (listColumnFields.Length != agreementFields.Length)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Mismatch error in number of ListColumnFields and agreementFields of {0} list", Constants.DATA_MAPPING_LIST_NAME));
                return;
            }
            // The agreement's field values are fetched once and reused for every item; a null
            // result, like a null itemId, ends the method with no changes.
            Dictionary<string, string> dataMappingPairs = SharepointOnpremSolution.src.Adobe.Sign.Utils.DataMappingUtil.GetDataMappingDictionary(adobeSignConfig, agreementId);
            if (itemId == null || dataMappingPairs == null)
            {
                return;
            }
            // itemId can name several items, such as "4,9"; each is converted and updated on its
            // own, and a failure on one is logged without stopping the others.
            string[] allItemIdsOfTheList = itemId.Split(',');
            foreach (string currentItem in allItemIdsOfTheList)
            {
                try
                {
                    UpdateDataMappedListItem(web, listId, Convert.ToInt32(currentItem), dataMappingPairs, listColumnFields, agreementFields);
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in handling item {0} for agreement {1} {2}", currentItem, agreementId, ex.Message));
                }
            }
        }
        /**
         * Update the list item of the specific listId and itemId
         */
        private static void UpdateDataMappedListItem(SPWeb currentWeb, string listId, int itemId, Dictionary<string, string> dataMappingPairs, string[] listColumnFields, string[] agreementFields)
        {
            if (dataMappingPairs == null)
            { 
                return;
            }
            SPList sourceList = null;
            try
            {
                // The lookups, the per-field writes and the single Update share one try block;
                // ArgumentException is logged as a missing item, and anything else as a general
                // update error.
                sourceList = currentWeb.Lists.GetList(new Guid(listId), false);
                SPListItem listItem = sourceList.GetItemByIdSelectedFields(itemId, Array.ConvertAll(listColumnFields, field => field.Trim()));
                // Unsafe updates are switched on just before the writes and switched off in the
                // finally block, whether or not Update succeeds.
                currentWeb.AllowUnsafeUpdates = true;
                for (int i = 0; i < agreementFields.Length; i++)
                {
                    try 
                    {
                        // Checkbox columns, found by the field's type name matching
                        // SHAREPOINT_CHECK_BOX_TYPE, get a bool that is true only when the
                        // agreement value equals ADOBE_SIGN_CHECK_BOX_TYPE_TRUE exactly; every
                        // other column gets the agreement value as a string.
                        if (sourceList.Fields.GetField(listColumnFields[i].Trim()).Type.ToString().Equals(Constants.SHAREPOINT_CHECK_BOX_TYPE))
                        {
                            listItem[listColumnFields[i].Trim()] = dataMappingPairs[agreementFields[i].Trim()].Equals(Constants.ADOBE_SIGN_CHECK_BOX_TYPE_TRUE);
                        }
                        else
                        {
                            listItem[listColumnFields[i].Trim()] = dataMappingPairs[agreementFields[i].Trim()];
                        }
                    }
                    catch (Exception ex)
                    {
                        // A field missing from the agreement data or a column missing from the
                        // list throws above; the error is logged, that column keeps its old value,
                        // and the remaining columns are still written.
                        AdobeSignDiagnosticsService.LogError(string.Format("Error ocurred in updating fields of list id {0} item id {1}  {2}", listId, itemId, ex.Message));
                    }
                }
                // One Update saves all the successfully assigned columns together.
                listItem.Update();
            }
            catch (ArgumentException ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Item with item id {0} of list id {1} doesn't exist {2}", itemId, listId, ex.Message));
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error ocurred in updating fields of list id {0} item id {1}  {2}", listId, itemId, ex.Message));
            }
            finally
            {
                currentWeb.AllowUnsafeUpdates = false;
            }
        }

        public static DataMappingItem GetDataMappingEntry(SPWeb rootWeb, string listId)
        {
            DataMappingManager dataMappingManager = new DataMappingManager(rootWeb);
            return dataMappingManager.GetDataMappingItem(listId);
        }
    }
}
