/*
 * Base of the pages that act on items selected in a list or library. After the role and email
 * checks it reads the request: the list id, the comma-separated item ids, the list type
 * (a SharePointDataType name or number), and the processed and document-selected flags. The list
 * and items are required, and checked by ListUtils.validateListAndItemID, only on the first
 * request; the processed request a page redirects to carries just its result, so there they are
 * read when present. Bad or missing ids are refused with the localized INVALID_LIST_OR_ITEM_ID text.
 */
using System;
using System.Collections.Specialized;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;

namespace Adobe.Sign.Filters
{
    public class ListItemActionFilter : UserProfileFilter
    {
        /// <summary>
        /// Query string keys of the selected list and items.
        /// </summary>
        public static readonly string LIST_ID_PARAM = "listId";
        public static readonly string ITEM_IDS_PARAM = "itemIds";

        protected string ListID { get; private set; }
        protected int[] ItemsID { get; private set; }
        protected bool IsDocumentLibrary { get; private set; }
        protected string ISRequestProcessed { get; private set; }
        protected string ISDocumentSelected { get; private set; }

        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            NameValueCollection queryString = Request.QueryString;
            ISRequestProcessed = queryString[Constants.REQUEST_PROCESSED_PARAM];
            ISDocumentSelected = queryString[Constants.DOCUMENT_SELECTED_PARAM];
            SharePointDataType listType;
            IsDocumentLibrary = Enum.TryParse(queryString[Constants.LIST_TYPE_PARAM], true, out listType) && listType == SharePointDataType.DOCUMENT_LIBRARY;

            string listId = queryString[LIST_ID_PARAM];
            string itemIds = queryString[ITEM_IDS_PARAM];
            int[] items = null;
            bool valid = ListUtils.validateListAndItemID(listId, itemIds, ref items);
            if (valid)
            {
                ListID = listId;
                ItemsID = items;
            }
            else if (string.IsNullOrEmpty(ISRequestProcessed))
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Invalid ListId {0} or item ids {1}", listId, itemIds));
                ExceptionUtility.handleException(new Utils.ApplicationException(ApplicationExceptionCode.INVALID_LIST_OR_ITEM_ID), true);
            }
        }
    }
}
