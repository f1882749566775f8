/*
 * Holds the fixed names the add-in shares between its code paths: query string parameter names,
 * layout page names, list names and field names, group and permission level names, the two
 * permission masks, timer job names and check box type strings. AppUtils reads several of these,
 * for the resource file, the client ID parameters and the role groups.
 */
namespace Adobe.Sign.Utils
{
    
    using Microsoft.SharePoint;

    /// <summary>
    /// All members are static readonly values, so they are shared by the whole process and read at
    /// run time.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// name header value of the App that will be displayed while signing is in process
        /// </summary>
        public static readonly string COMPANY_NAME = "Adobe Sign";

        /// <summary>
        /// Resource file name stored in resource folder.
        /// </summary>
        public static readonly string RESOURCE_FILE = "AdobeSign.Strings";
        
        /// <summary>
        /// These are the query string keys. The source, type and spversion keys feed the client ID
        /// built in AppUtils, and those values are URL-decoded there.
        /// </summary>
        public static readonly string REQUEST_PROCESSED_PARAM = "requestProcessed";
        public static readonly string DOCUMENT_SELECTED_PARAM = "documentSelected";
        public static readonly string ACTION_SOURCE_PARAM = "source";
        public static readonly string LIST_TYPE_PARAM = "type";
        public static readonly string IFRAME_URL = "url";
        public static readonly string EXTERNAL_ID = "externalId";
        /// <summary>
        /// A missing spversion value becomes an empty field in the client ID, not an error.
        /// </summary>
        public static readonly string SP_PLATFORM_VERSION_PARAM = "spversion";

        /// <summary>
        /// Layouts directory relative URI base
        /// </summary>
        public static readonly string APPLICATION_FOLDER_RELATIVE_LAYOUT = "AdobeSign";
        /// <summary>
        /// The page names are relative to the layouts folder named just above.
        /// </summary>
        public static readonly string MANAGE_PAGE_NAME = "ManagePage.aspx";
        public static readonly string SEND_PAGE_NAME = "SendPage.aspx";
        public static readonly string LIBRARY_PAGE_NAME = "LibraryPage.aspx";
        /// <summary>
        /// These list names are used to look lists up by title, so renaming one makes TryGetList
        /// return null for lists created under the old name.
        /// </summary>
        public static readonly string ACCOUNT_SETTING_LIST_NAME = "AdobeSignAccountSetting";
        public static readonly string PERSONAL_SETTING_LIST_NAME = "AdobeSignPersonalSetting";
        public static readonly string AGREEMENT_LIST_NAME = "AdobeSignAgreement";
        public static readonly string MERGE_MAPPING_LIST_NAME = "AdobeSignMergeMapping";
        public static readonly string DATA_MAPPING_LIST_NAME = "AdobeSignDataMapping";
        public static readonly string USER_INFO_LIST_NAME = "AdobeSignUserInfo";
        public static readonly string STORAGE_LIST_NAME = "AdobeSignStorageSetting";
        public static readonly string REMEMBER_SELECTION_LIST_NAME = "AdobeSignRememberSelection";
        /// <summary>
        /// The remember-selection list stores its rows under these three field names.
        /// </summary>
        public static readonly string REMEMBER_SELECTION_LIST_FIELD_1 = "LoginName";
        public static readonly string REMEMBER_SELECTION_LIST_FIELD_2 = "CustomListId";
        public static readonly string REMEMBER_SELECTION_LIST_FIELD_3 = "DocumentRelativeURL";
        public static readonly string TEMPLATE_MAPPING_LIST_FIELD_1 = "ListColumnFields";
        public static readonly string TEMPLATE_MAPPING_LIST_FIELD_2 = "AgreementFields";

        /// <summary>
        /// GetCurrentUserRole looks these two groups up by name. The group names are the same
        /// strings as the permission level names below, but they name different objects.
        /// </summary>
        public static readonly string ADMIN_GROUP = "Adobe Sign Admin";
        public static readonly string USER_GROUP = "Adobe Sign User";
        public static readonly string USER_PERMISSION_LEVEL = "Adobe Sign User";
        public static readonly string ADMIN_PERMISSION_LEVEL = "Adobe Sign Admin";
        /// <summary>
        /// The user level covers opening sites and pages and viewing, adding, editing and deleting
        /// list items.
        /// </summary>
        public static readonly SPBasePermissions userLevelBasePermissions = SPBasePermissions.AddListItems | SPBasePermissions.EditListItems |
                                                                            SPBasePermissions.DeleteListItems |
                                                                            SPBasePermissions.Open | SPBasePermissions.OpenItems |
                                                                            SPBasePermissions.ViewListItems |
                                                                            SPBasePermissions.ViewPages;
        /// <summary>
        /// The admin level includes every user-level permission. It adds BrowseDirectories,
        /// ManageLists, AddAndCustomizePages and ViewFormPages.
        /// </summary>
        public static readonly SPBasePermissions adminLevelBasePermissions = SPBasePermissions.ViewPages | SPBasePermissions.Open |
                                                                            SPBasePermissions.BrowseDirectories | SPBasePermissions.ViewListItems |
                                                                            SPBasePermissions.EditListItems |
                                                                            SPBasePermissions.DeleteListItems | SPBasePermissions.Open |
                                                                            SPBasePermissions.ManageLists | SPBasePermissions.EmptyMask |
                                                                            SPBasePermissions.AddAndCustomizePages | SPBasePermissions.AddListItems |
                                                                            SPBasePermissions.ViewFormPages | SPBasePermissions.OpenItems;

        /// <summary>
        /// The internal job name and the display name below are separate strings and can differ.
        /// </summary>
        public static readonly string TIMER_JOB_NAME = "Adobe Sign Auto Status Update Timer Job";
        public static readonly string ADOBE_SIGN_FEATURE_GUID = "320edaae-2084-425e-9c6c-1ada2e1f8155";
        public static readonly string TIMER_JOB_DISPLAY_NAME = "Adobe Sign Automatic Status Update Timer Job";


         //Adobe Sign supports only two values: Yes/No
        public static readonly string ADOBE_SIGN_CHECK_BOX_TYPE_TRUE = "Yes";
        /// <summary>
        /// This is the name of the SharePoint field type that is paired with the service's Yes
        /// check box value.
        /// </summary>
        public static readonly string SHAREPOINT_CHECK_BOX_TYPE = "Boolean";

    }
}
