/*
 * Two list-item models with the same three string properties, one for the data mapping list and
 * one for the merge mapping list. The managers look up each item by its ListId.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Adobe.SharePoint.List.Model;
using Adobe.SharePoint.List.Manager;
using Adobe.Sign.Utils;
using SharepointCommon;

namespace SharepointOnpremSolution.src.Adobe.SharePoint.List.Model
{
    /// <summary>
    /// ListId is the key that DataMappingManager matches exactly against the id it is given.
    /// </summary>
    public class DataMappingItem : SharepointCommon.Item
    {
        
        public virtual string AgreementFields { get; set; }
        public virtual string ListId { get; set; }
        public virtual string ListColumnFields { get; set; }
    }
}

namespace SharepointOnpremSolution.src.Adobe.SharePoint.List.Model
{
    /// <summary>
    /// Has the same shape as DataMappingItem but is a separate type, so it binds to the merge
    /// mapping list.
    /// </summary>
    public class MergeMappingItem : SharepointCommon.Item
    {
        
        public virtual string AgreementFields { get; set; }
        public virtual string ListId { get; set; }
        public virtual string ListColumnFields { get; set; }
    }
}
