/*
 * Two managers that each read one item, by list id, from either the data mapping or the merge
 * mapping list, and return it with its three text fields HTML-encoded. Each lookup opens an
 * elevated web through SharepointCommon from the site ID, queries the list named by the base
 * ListManager, and takes the first item whose ListId matches. A missing match or any other error
 * is logged as a message, and the method returns null.
 */
using Microsoft.SharePoint;
using SharepointOnpremSolution.src.Adobe.SharePoint.List.Model;
using SharepointCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;


namespace SharepointOnpremSolution.src.Adobe.SharePoint.List.Manager
{
    /// <summary>
    /// The constructor fixes the list name to the data mapping list; the site and list name come
    /// from the base ListManager.
    /// </summary>
    class DataMappingManager : global::Adobe.SharePoint.List.Manager.ListManager
    {

        public DataMappingManager(SPWeb site) : base(site, Constants.DATA_MAPPING_LIST_NAME)
        {
        }

        /// <summary>
        /// Returns null when no item has this ListId or when the query fails.
        /// </summary>
        public SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem GetDataMappingItem(string listId)
        {
            SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem item = null;

            // The elevated web is opened from the site's ID and is disposed when the using block
            // ends, which includes after the return inside it.
            using (IQueryWeb web = WebFactory.Elevated(site.Site.ID))
            {
                web.Unsafe();
                IQueryList<SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem> collection = web.GetByName<SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem>(listName);
                try
                {
                    // The comparison uses ordinal, case-sensitive string equality. If several
                    // items match, the first one is returned, and if none match, First throws,
                    // which the catch turns into a null result.
                    item = collection.Items().First(i => i.ListId == listId);

                    // Clean item fields
                    item = HtmlEncodeDataMappingItem(item);
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Error occurred while fetching data mapping list item from {0} list. {1}", this.listName, ex.Message));
                }
                return item;
            }
        }

        /// <summary>
        /// Encodes the passed object in place and returns the same instance. Because ListId is
        /// encoded too, an id of "a&amp;b" comes back as "a&amp;amp;b" and no longer equals the raw
        /// id.
        /// </summary>
        public SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem HtmlEncodeDataMappingItem(SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.DataMappingItem dataMappingItem)
        {
            dataMappingItem.AgreementFields = SPHttpUtility.HtmlEncode(dataMappingItem.AgreementFields);
            dataMappingItem.ListId = SPHttpUtility.HtmlEncode(dataMappingItem.ListId);
            dataMappingItem.ListColumnFields = SPHttpUtility.HtmlEncode(dataMappingItem.ListColumnFields);
            return dataMappingItem;
        }
    }
}




namespace SharepointOnpremSolution.src.Adobe.SharePoint.List.Manager
{
    /// <summary>
    /// Mirrors DataMappingManager, but with the list name fixed to the merge mapping list.
    /// </summary>
    class MergeMappingManager : global::Adobe.SharePoint.List.Manager.ListManager
    {

        public MergeMappingManager(SPWeb site) : base(site, Constants.MERGE_MAPPING_LIST_NAME)
        {
        }

        /// <summary>
        /// Returns null when no item has this ListId or when the query fails, just as
        /// GetDataMappingItem does.
        /// </summary>
        public SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem GetMergeMappingItem(string listid)
        {
            SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem item = null;

            using (IQueryWeb web = WebFactory.Elevated(site.Site.ID))
            {
                web.Unsafe();
                IQueryList<SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem> collection = web.GetByName<SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem>(listName);
                try
                {
                    // As with the data mapping lookup, the match is exact and the first item wins;
                    // no match throws and leaves item null.
                    item = collection.Items().First(i => i.ListId == listid);

                    // Clean item fields
                    item = HtmlEncodeMergeMappingItem(item);
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Error occurred while fetching merge mapping item from {0} list. {1}", this.listName, ex.Message));
                }
                return item;
            }
        }

        /// <summary>
        /// Mutates the given item rather than copying it, so the caller's object holds the encoded
        /// values afterward.
        /// </summary>
        public SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem HtmlEncodeMergeMappingItem(SharepointOnpremSolution.src.Adobe.SharePoint.List.Model.MergeMappingItem mergeMappingItem)
        {
            mergeMappingItem.AgreementFields = SPHttpUtility.HtmlEncode(mergeMappingItem.AgreementFields);
            mergeMappingItem.ListId = SPHttpUtility.HtmlEncode(mergeMappingItem.ListId);
            mergeMappingItem.ListColumnFields = SPHttpUtility.HtmlEncode(mergeMappingItem.ListColumnFields);
            return mergeMappingItem;
        }
    }
}
