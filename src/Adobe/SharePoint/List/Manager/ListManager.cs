/*
 * Base for the list managers: holds the web and the list name that each subclass passes to its
 * constructor and uses for every query.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SharepointCommon;

namespace Adobe.SharePoint.List.Manager
{
    /// <summary>
    /// Object to access SharePoint List
    /// This classes encapsulate logic for List access: queries, parsing
    /// </summary>
    public abstract class ListManager
    {
        protected SPWeb site;
        protected string listName;

        public ListManager(SPWeb site, string listName)
        {
            this.site = site;
            this.listName = listName;
        }
    }
}
