/*
 * Sets up and tears down the add-in's footprint in a site collection: two groups, two permission
 * levels bound to the add-in's lists, item-level permission settings on three lists, a
 * remember-selection list, and multi-line mapping columns. Every method is static and acts only on
 * the site or web passed in, so all state lives in SharePoint itself. configurePermissions refers
 * by name to the two groups made by addAdobeSignGroups and to the lists the other methods
 * configure. ResetPermissions walks the same eight lists that configurePermissions binds.
 */
using Adobe.Sign.Groups;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using System.Globalization;


namespace Adobe.SharePoint.Feature
{
    /// <summary>
    /// Holds no fields, so its methods can run in any order that the named groups and lists allow.
    /// </summary>
    public class FeatureUtils
    {
        /// <summary>
        /// Both group descriptions come from the localized string table for the caller's current UI
        /// culture, so they follow the language of whoever runs the setup.
        /// </summary>
        public static void addAdobeSignGroups(SPSite site)
        {
            SharepointGroups groups = new SharepointGroups(site);
            groups.createGroup(site, Constants.ADMIN_GROUP, AppUtils.GetLocalizedString("GROUP_DESCRIPTION_ADMIN", CultureInfo.CurrentUICulture.LCID));
            groups.createGroup(site, Constants.USER_GROUP, AppUtils.GetLocalizedString("GROUP_DESCRIPTION_USER", CultureInfo.CurrentUICulture.LCID));
            // A single update on the root web commits the work for both groups together.
            site.RootWeb.Update();
        }

        /// <summary>
        /// Removes the same two group names that addAdobeSignGroups creates, followed by one root
        /// web update.
        /// </summary>
        public static void removeAdobeSignGroups(SPSite site)
        {
            var groups = new SharepointGroups(site);
            groups.removeGroup(site, Constants.ADMIN_GROUP);
            groups.removeGroup(site, Constants.USER_GROUP);
            site.RootWeb.Update();
        }

        /// <summary>
        /// Creates both permission levels first, then binds them to groups on each list, then
        /// grants them at the root web. The admin group gets the admin level on all eight lists,
        /// and the user group gets the user level on three.
        /// </summary>
        public static void configurePermissions(SPSite site)
        {
            AppUtils.CreatePermissionLevel(site, Constants.ADMIN_PERMISSION_LEVEL, AppUtils.GetLocalizedString("PERMISSION_ADMIN_LEVEL_DESCRIPTION", CultureInfo.CurrentUICulture.LCID), Constants.adminLevelBasePermissions);
            AppUtils.CreatePermissionLevel(site, Constants.USER_PERMISSION_LEVEL, AppUtils.GetLocalizedString("PERMISSION_USER_LEVEL_DESCRIPTION", CultureInfo.CurrentUICulture.LCID), Constants.userLevelBasePermissions);

            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.ACCOUNT_SETTING_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.USER_INFO_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.DATA_MAPPING_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.MERGE_MAPPING_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.PERSONAL_SETTING_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.STORAGE_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.AGREEMENT_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.ADMIN_PERMISSION_LEVEL, Constants.ADMIN_GROUP, Constants.REMEMBER_SELECTION_LIST_NAME);
            // The user group reaches only the personal settings, agreement and remember-selection
            // lists, which are the same three that editListSettings changes at item level.
            AppUtils.AssignGroupPermissionsForList(site, Constants.USER_PERMISSION_LEVEL, Constants.USER_GROUP, Constants.PERSONAL_SETTING_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.USER_PERMISSION_LEVEL, Constants.USER_GROUP, Constants.AGREEMENT_LIST_NAME);
            AppUtils.AssignGroupPermissionsForList(site, Constants.USER_PERMISSION_LEVEL, Constants.USER_GROUP, Constants.REMEMBER_SELECTION_LIST_NAME);

            // The root web grant comes after the per-list grants and uses the same group-to-level
            // pairs.
            AppUtils.AssignPermissionsToGroups(site.RootWeb, Constants.ADMIN_GROUP, Constants.ADMIN_PERMISSION_LEVEL);
            AppUtils.AssignPermissionsToGroups(site.RootWeb, Constants.USER_GROUP, Constants.USER_PERMISSION_LEVEL);
        }

        /// <summary>
        /// Applies item-level permission settings only to the three lists that the user group can
        /// reach.
        /// </summary>
        public static void editListSettings(SPSite site)
        {
            AppUtils.AssignListItemPermissions(site.RootWeb, Constants.PERSONAL_SETTING_LIST_NAME);
            AppUtils.AssignListItemPermissions(site.RootWeb, Constants.AGREEMENT_LIST_NAME);
            AppUtils.AssignListItemPermissions(site.RootWeb, Constants.REMEMBER_SELECTION_LIST_NAME);
        }

        /// <summary>
        /// Takes a web rather than a site, and covers exactly the eight lists that
        /// configurePermissions binds for the admin group.
        /// </summary>
        public static void ResetPermissions(SPWeb web)
        {
            AppUtils.ResetListPermissions(web, Constants.ACCOUNT_SETTING_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.USER_INFO_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.DATA_MAPPING_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.MERGE_MAPPING_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.PERSONAL_SETTING_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.STORAGE_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.AGREEMENT_LIST_NAME);
            AppUtils.ResetListPermissions(web, Constants.REMEMBER_SELECTION_LIST_NAME);
        }

        /// <summary>
        /// The first two columns are single-line Text and the third is Note, which is multi-line
        /// text, so the third can hold longer values.
        /// </summary>
        public static void CreateRememberSelectionList(SPWeb web)
        {
            // Define the remember selection list fields
            var fields = new System.Collections.Generic.Dictionary<string, SPFieldType>
            {
                { Constants.REMEMBER_SELECTION_LIST_FIELD_1, SPFieldType.Text },
                { Constants.REMEMBER_SELECTION_LIST_FIELD_2, SPFieldType.Text },
                { Constants.REMEMBER_SELECTION_LIST_FIELD_3, SPFieldType.Note }
            };

            AppUtils.createCustomList(web, Constants.REMEMBER_SELECTION_LIST_NAME, AppUtils.GetLocalizedString("REMEMBER_SELECTION_LIST_DESCRIPTION", CultureInfo.CurrentUICulture.LCID), SPListTemplateType.GenericList, fields, true, false);
        }

        /// <summary>
        /// Creates only the remember-selection list; the other lists named in this class are not
        /// created here.
        /// </summary>
        public static void CreateLists(SPWeb web)
        {
            // Sets up the remember selection list
            CreateRememberSelectionList(web);
        }

        /// <summary>
        /// Turns on unsafe updates on the web so it will accept the column-type changes made below.
        /// </summary>
        public static void EnableLargeTemplateMappings(SPWeb web)
        {
            web.AllowUnsafeUpdates = true;

            // Both mapping columns become Note fields, which are multi-line, so they are not bound
            // by the 255-character limit of single-line text columns.
            var fields = new System.Collections.Generic.Dictionary<string, SPFieldType>
            {
                { Constants.TEMPLATE_MAPPING_LIST_FIELD_1, SPFieldType.Note },
                { Constants.TEMPLATE_MAPPING_LIST_FIELD_2, SPFieldType.Note }
            };

            // The same dictionary is applied to both lists, so the data mapping and merge mapping
            // lists must use the same two column names.
            AppUtils.ChangeListFieldsDataType(web, Constants.DATA_MAPPING_LIST_NAME, fields);
            AppUtils.ChangeListFieldsDataType(web, Constants.MERGE_MAPPING_LIST_NAME, fields);
        }
    }
}
