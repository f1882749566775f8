/*
 * Supplies static helpers that connect this SharePoint add-in to the signing service and set up
 * the lists and security it relies on. BuildAdobeSignConfig reads the web's account setting, looks
 * up and stores the account's API access point the first time, and returns the config that
 * ProvisionUser and UploadDocumentsToAdobeSign pass to the service API classes. User identity
 * comes from the root web, either from the custom user info list or from the SharePoint user's
 * name split by GetUserNames. The permission and list helpers log their failures and swallow them,
 * so one failed setup step does not stop the next.
 */
namespace Adobe.Sign.Utils
{
    using Adobe.Sign.Api;
    using Adobe.Sign.Api.Configuration;
    using Adobe.Sign.Api.Model.Agreements;
    using Adobe.Sign.Api.Model.TransientDocuments;
    using Adobe.Sign.Api.Model.Users;
    using Adobe.Sign.Logging;
    using Adobe.SharePoint.List.Manager;
    using Adobe.SharePoint.List.Model;
    using Adobe.SharePoint.Profile;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using RestSharp.Extensions.MonoHttp;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Text;
    using System.Web.UI;


    /// <summary>
    /// Utility class for application helper methods needed in different classes
    /// It has methods to get localized strings, build the Adobe Sign API config,
    /// provision users, read user profile info from the custom user info list or
    /// SharePoint, upload documents and manage lists, groups and permissions.
    /// </summary>
    public class AppUtils
    {
        /// <summary>
        /// Get resource string for key and locale
        /// </summary>
        /// <param name="resourceName">Name of the resource</param>
        /// <param name="LCID">Local Content Id</param>
        /// <returns></returns>
        public static string GetLocalizedString(string resourceName, int LCID)
        {
            // A null or empty key returns an empty string without a lookup. Otherwise the key
            // becomes a resource token, so "INVALID_USER_EMAIL" is resolved as
            // "$Resources:INVALID_USER_EMAIL" from RESOURCE_FILE for the given locale.
            if (String.IsNullOrEmpty(resourceName))
            {
                return String.Empty;
            }
            return SPUtility.GetLocalizedString(
                String.Format("$Resources:{0}", resourceName),
                Constants.RESOURCE_FILE,
                (UInt32)LCID);
        }

        /// <summary>
        /// Builds Adobe Sign API config from the account setting of the web
        /// </summary>
        /// <param name="spWeb">Web whose account setting is used.</param>
        /// <param name="userEmail">Email of the user the calls are made for.</param>
        /// <param name="requestPage">Page of the current request, may be null.</param>
        /// <returns>AdobeSignApiConfig</returns> 
        
        public static AdobeSignApiConfig BuildAdobeSignConfig(SPWeb spWeb, string userEmail, Page requestPage = null)
        {
            // Get eSign Settings
            AccountSettingManager accountSettingManager = new AccountSettingManager(spWeb);
            // The setting is read from the web passed in, so different webs can carry different
            // integration keys and access points.
            AccountSettingItem accountSetting = accountSettingManager.GetAccountSetting();

            AdobeSignDiagnosticsService.LogMessage(string.Format("Fetched account setting for {0}",spWeb.Url));
            AdobeSignApiConfig adobeSignConfig = new AdobeSignApiConfig();

            // The token and the starting base URL are set first because the base-URI lookup below
            // runs with this same config before the final URL is known.
            adobeSignConfig.AdobeSignToken = accountSetting.IntegrationKey;
            adobeSignConfig.AdobeSignApiBaseUrl = accountSetting.BaseApiAccessPoint;
            adobeSignConfig.XApiClientId = CreateXAPIClientID(requestPage);
            

            // The access point is looked up only while the stored setting has none. After the
            // first lookup it is written back, so later calls skip this network round trip.
            if (string.IsNullOrEmpty(accountSetting.ApiAccessPoint))
            {
                Adobe.Sign.Api.BaseUrisApi baseUrisApi = new Adobe.Sign.Api.BaseUrisApi();
                Adobe.Sign.Api.Model.BaseUris.BaseUriInfo baseUriInfo = baseUrisApi.GetBaseUris(adobeSignConfig);
                // The lookup result is copied into the in-memory setting so the write-back below
                // stores it and the assignment after this block uses it.
                accountSetting.ApiAccessPoint = baseUriInfo.ApiAccessPoint;
                AdobeSignDiagnosticsService.LogMessage(string.Format("Fetched base url setting {0} for site {1}", accountSetting.ApiAccessPoint, spWeb.Url));
                //Update data setting in storage
                accountSettingManager.UpdateAdobeSignApiAccessPoint(accountSetting);
            }

            adobeSignConfig.UserEmail = userEmail;
            adobeSignConfig.AdobeSignApiBaseUrl = accountSetting.ApiAccessPoint;
            
            return adobeSignConfig;
        }

        /// <summary>
        /// Provision User into AdobeSign . Name and email are picked from the custom user info list or SharePoint profile
        /// The password is generated.
        /// </summary>
        public static void ProvisionUser()
        {
            // Profile fields can come back null when the custom profile list has no entry for the
            // current user, and the checks below handle that case.
            UserProfile userInfo = GetCurrentUserProfileInfo();

            // Validating UserProfile first and last name.
            if (String.IsNullOrEmpty(userInfo.FirstName) || String.IsNullOrEmpty(userInfo.LastName))
            {
                // A missing first or last name stops provisioning with an exception, because the
                // user account request needs both names.
                AdobeSignDiagnosticsService.LogError(string.Format("FirstName and LastName for provisioning are not configured for {0}.", SPContext.Current.Web.CurrentUser.LoginName));
                throw new ApplicationException(ApplicationExceptionCode.INVALID_USER_NAME);
            }

            // Validating userprofile Email.
            if (String.IsNullOrEmpty(userInfo.UserEmail))
            {
                // A missing email sends the request to the localized error page instead of
                // throwing.
                AdobeSignDiagnosticsService.LogError(string.Format("User {0} Email is not configured", SPContext.Current.Web.CurrentUser.LoginName));
                SPUtility.TransferToErrorPage(GetLocalizedString("INVALID_USER_EMAIL", CultureInfo.CurrentUICulture.LCID));
            }
            
            AdobeSignDiagnosticsService.LogMessage(string.Format("Provisioning User:{0},{1},{2}", userInfo.UserEmail,userInfo.FirstName,userInfo.LastName));
            // No email and no page are passed, so the client ID gets the farm build version and
            // the config's UserEmail stays null.
            AdobeSignApiConfig adobeSignConfig = BuildAdobeSignConfig(SPContext.Current.Web,null,null);
            // The password is random and is never returned or logged. Its length is the service's
            // minimum.
            UserCreationInfo user = new UserCreationInfo
            {
                Email = userInfo.UserEmail,
                FirstName = userInfo.FirstName,
                LastName = userInfo.LastName,
                Password = PasswordUtils.GeneratePassword(ApiConfiguration.MIN_ADOBE_SIGN_PASSWORD_LENGTH)
            };

            // Any failure from CreateUser propagates to the caller, so the success message below
            // is logged only after the account was created.
            UsersApi usersApi = new UsersApi();
            usersApi.CreateUser(adobeSignConfig, user);
            AdobeSignDiagnosticsService.LogMessage(string.Format("User Provisioned Successfully:{0},{1},{2}", userInfo.UserEmail, userInfo.FirstName, userInfo.LastName));
        }

        /// <summary>
        /// A method to create unique XAPI Client ID.
        /// format is: [eSignType];[pluginVersion];[productVersion];[listtype];[acionsource]
        /// </summary>
        /// <param name="requestPage"></param>
        /// <returns></returns>
        private static String CreateXAPIClientID(Page requestPage)
        {
            // Starts with the platform and app version, for example "P;V". The remaining fields
            // depend on whether a page is available.
            StringBuilder xApiClientID = new StringBuilder();
            xApiClientID.AppendFormat("{0};{1}", ApiConfiguration.INTEGRATION_PLATFORM, ApiConfiguration.APP_VERSION);
            if (requestPage != null)
            {
                // The query string supplies the three extra fields, and each one is URL-decoded
                // before use.
                NameValueCollection qsCollection = requestPage.Request.QueryString;
                string listType = HttpUtility.UrlDecode(qsCollection[Constants.LIST_TYPE_PARAM]);
                string actionSource = HttpUtility.UrlDecode(qsCollection[Constants.ACTION_SOURCE_PARAM]);
                string productVersion = HttpUtility.UrlDecode(qsCollection[Constants.SP_PLATFORM_VERSION_PARAM]);
                // Missing parameters become empty fields, so the ID keeps five positions. With
                // only the list type present it becomes "P;V;;type;".
                xApiClientID.AppendFormat(";{0};{1};{2}", (String.IsNullOrEmpty(productVersion) ? "" : productVersion), (String.IsNullOrEmpty(listType) ? "" : listType), (String.IsNullOrEmpty(actionSource) ? "" : actionSource));
            }
            else
            {
                // Without a request, such as in background work, only the farm build version is
                // added, giving three fields "P;V;build".
                xApiClientID.AppendFormat(";{0}", SPFarm.Local.BuildVersion);
            }

            return xApiClientID.ToString();          
        }

        /// <summary>
        /// Get Email, First and Last Name of the current user
        /// </summary>
        /// <returns></returns>
        public static UserProfile GetCurrentUserProfileInfo()
        {
            // The profile starts empty and stays that way when the custom info list has no row for
            // this user.
            UserProfile userProfile = new UserProfile();
            
            // Getting Rootweb instance to fetch account setting and user profile info from list
            SPWeb rootweb = SPContext.Current.Site.RootWeb;
            // The root web is used rather than the current web, so the setting and the user info
            // list are always the site collection's.
            AccountSettingManager accountSettingManager = new AccountSettingManager(rootweb);

            // This flag chooses the source: the admin-maintained user info list, or the SharePoint
            // user's email and display name.
            if (accountSettingManager.GetAccountSetting().UserCustomProfileInfo)
            {
                UserInfoManager userInfoManager = new UserInfoManager(rootweb);
                UserInfoItem user = userInfoManager.GetUserInfo(rootweb.CurrentUser.ID);
                // The list entry is looked up by the root web's user ID, and a missing entry
                // leaves all three fields null.
                if (user != null)
                {
                    userProfile.UserEmail = user.UserEmail;
                    userProfile.FirstName = user.UserFirstName;
                    userProfile.LastName = user.UserLastName;
                }
            }
            else
            {
                userProfile.UserEmail = rootweb.CurrentUser.Email;
                String firstName = "";
                String lastName = "";
                // The display name is split into first and last name, so "Jane Q Doe" gives first
                // "Jane" and last "Q Doe".
                GetUserNames(rootweb.CurrentUser.Name, out firstName, out lastName);
                userProfile.FirstName = firstName;
                userProfile.LastName = lastName;
            }

            return userProfile;
        }

        /// <summary>
        /// Get User Role
        /// </summary>
        /// <returns> Adobe Sign user role </returns>
        public static Role GetCurrentUserRole()
        {
            // The checks run from highest to lowest role. A site collection admin or an
            // admin-group member gets ADMIN even if also in the user group, and anyone in neither
            // group gets NONE.
            if (SPContext.Current.Web.UserIsSiteAdmin)
            {
                return Role.ADMIN;
            }
            else if (SPContext.Current.Web.SiteGroups.GetByName(Constants.ADMIN_GROUP).ContainsCurrentUser)
            {
                return Role.ADMIN;
            }
            else if (SPContext.Current.Web.SiteGroups.GetByName(Constants.USER_GROUP).ContainsCurrentUser)
            {
                return Role.USER;
            }
            return Role.NONE;
        }

        /// <summary>
        /// this method sets first and lastname based on username
        /// </summary>
        /// <param name="name" type="String">
        ///   <para>
        ///     logged in user name.
        ///   </para> 
        /// </param>
        public static void GetUserNames(string name, out String firstName, out String lastName)
        {

            // Backslash, space and dot all count as separators. For example, "DOMAIN\jane.doe"
            // splits into "DOMAIN", "jane" and "doe".
            string[] splitNameArray = name.Split(new char[] { '\\', ' ', '.' });
            firstName = String.Empty;
            lastName = String.Empty;
            // With no separator the whole name becomes the first name and the last name stays
            // empty. An empty name gives an empty first name.
            if (splitNameArray.Length <= 1)
            {
                firstName = name;
                return;
            }
            else
            {
                // The first piece is always the first name, and every later piece is joined with
                // single spaces into the last name. In the example above that gives "DOMAIN" and
                // "jane doe".
                firstName = splitNameArray[0];
                StringBuilder lastNameFromSplit = new StringBuilder();
                for (int i = 1; i < splitNameArray.Length; i++)
                {
                    lastNameFromSplit.AppendFormat("{0} ", splitNameArray[i]);
                }

                // Trim drops the trailing space added after the last piece.
                lastName = lastNameFromSplit.ToString().Trim();
            }

        }

        /// <summary>
        /// this method builds interactive object required for send Document API
        /// </summary>
        public static InteractiveOptions BuildSendDocumentInteractiveOptions(Boolean sendThroughWeb, Boolean isAuthoringRequested)
        {
            // The send page allows uploads from library documents and local files but not from web
            // connectors.
            FileUploadOptions fileUploadOptions = new FileUploadOptions();
            fileUploadOptions.LibraryDocument = true;
            fileUploadOptions.LocalFile = true;
            fileUploadOptions.WebConnectors = false;

            SendThroughWebOptions sendThroughWebOptions = new SendThroughWebOptions();
            sendThroughWebOptions.FileUploadOptions = fileUploadOptions;

            InteractiveOptions interactiveOptions = new InteractiveOptions();
            // The caller chooses between sending through the web page and sending directly, and
            // whether authoring is requested.
            interactiveOptions.SendThroughWeb = sendThroughWeb;
            interactiveOptions.AutoLoginUser = true;
            interactiveOptions.SendThroughWebOptions = sendThroughWebOptions;
            // The page opens without chrome and logs the user in automatically.
            interactiveOptions.NoChrome = true;
            interactiveOptions.AuthoringRequested = isAuthoringRequested;

            return interactiveOptions;
        }

        /// <summary>
        /// this method uploads the file to Adobe Sign server
        /// </summary>
        public static List<FileInfo> UploadDocumentsToAdobeSign(SPWeb web, AdobeSignApiConfig adobeSignConfig, string ListID, int[] ItemsID, string serverRelativeURL = null)
        {
            // The method returns one FileInfo per uploaded document, in input order. Each one
            // holds only the transient document ID that the service returned.
            TransientDocumentsApi transientDocumentsApi = new TransientDocumentsApi();
            List<FileInfo> fileInfos = new List<FileInfo>();

            // Both IDs must be null to upload a single file by server-relative URL. Otherwise
            // ListID must be a GUID string and ItemsID a non-null array.
            if (ItemsID == null && ListID == null)
            {
                SPFile file = null;
                Byte[] fileContent = null;

                try
                {
                    // The URL may arrive HTML-encoded, so it is decoded before the file lookup.
                    serverRelativeURL = SPHttpUtility.HtmlDecode(serverRelativeURL);
                    file = web.GetFile(serverRelativeURL);

                    // The size is checked before OpenBinary, so an oversized file is never read
                    // into memory.
                    if (file.Length > ApiConfiguration.MAX_FILE_SIZE_FOR_SEND)
                    {
                        AdobeSignDiagnosticsService.LogError(String.Format("SharePoint document size is too large. Actual File Size= {0} B", file.Length));
                        throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SIZE);
                    }

                    fileContent = file.OpenBinary();
                }
                catch (ApplicationException ex)
                {
                    // The size error is rethrown as is, so the more general catch below does not
                    // replace it with the bad-URL code.
                    throw ex;
                }
                catch (System.Exception ex)
                {
                    // Any other read failure, such as a missing file or a bad path, is logged and
                    // reported as an invalid document URL.
                    AdobeSignDiagnosticsService.LogError(String.Format("Adobe Sign: Failure in read operation for Document upload. {0}", ex.Message));
                    throw new ApplicationException(ApplicationExceptionCode.INVALID_SERVER_RELATIVE_DOC_URL);
                }

                // The upload runs outside the try block, so service errors reach the caller
                // unchanged.
                TransientDocumentResponse transientResponse = transientDocumentsApi.CreateTransientDocument(adobeSignConfig, fileContent, file.Name, null);
                FileInfo fileInfo = new FileInfo();
                fileInfo.TransientDocumentId = transientResponse.TransientDocumentId;
                fileInfos.Add(fileInfo);
            }
            else
            {
                // The list is looked up by GUID on the given web. An empty ItemsID array gives an
                // empty result with no uploads.
                SPList list = web.Lists.GetList(new Guid(ListID), false);

                foreach (int ID in ItemsID)
                {
                    SPListItem item = list.GetItemById(ID);
                    // Each item is validated before its file is read. Items are uploaded one at a
                    // time, so a failure partway leaves the earlier uploads already done.
                    ListUtils.validateDocumentLibraryFileInfo(item);
                    Byte[] fileContent = item.File.OpenBinary();
                    TransientDocumentResponse transientResponse = transientDocumentsApi.CreateTransientDocument(adobeSignConfig, fileContent, item.File.Name, null);
                    FileInfo fileInfo = new FileInfo();
                    fileInfo.TransientDocumentId = transientResponse.TransientDocumentId;
                    fileInfos.Add(fileInfo);
                }
            }

            return fileInfos;
        }

        /// <summary>
        /// Adding defined permissions to admin and user groups on AdobeSignData List
        /// </summary>
        /// <param name="site"> SPSite object of the current scope</param>
        /// <param name="role"> Name of the permission to be assigned to the group </param>
        /// <param name="groupName"> Name of the group </param>
        /// <param name="listName"> Name of the list beign worked upon</param>
        public static void AssignGroupPermissionsForList(SPSite site, string role, string groupName, string listName)
        {
            // The list is always taken from the site's root web. A missing list is logged and the
            // method returns without changes.
            SPWeb web = site.RootWeb;
            SPList listObj = web.Lists.TryGetList(listName);
            if (listObj == null)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in fetching {0} list object", listName));
                return;
            }

            // The role assignment work runs with elevated privileges, and any error inside is
            // logged rather than thrown.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    SPRoleAssignment permissionsAssignment = new SPRoleAssignment(web.SiteGroups[groupName]);
                    web.AllowUnsafeUpdates = true;
                    permissionsAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions[role]);
                    // Passing false breaks inheritance without copying the inherited assignments.
                    // The list then holds unique permissions, and the assignment added next is
                    // among them.
                    listObj.BreakRoleInheritance(false);
                    listObj.RoleAssignments.Add(permissionsAssignment);
                    listObj.Update();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Permissions set on {0} list for {1} group", listName, groupName));
                }
                catch (System.Exception ex)
                {
                    // Errors such as an unknown group or role name end up here. Callers get no
                    // signal that permissions were not set.
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in setting permissions on {0} list. {1}", listName, ex.Message));
                }
            });
        }

        /// <summary>
        /// returns whether the status code is final 
        /// </summary>
        public static bool IsStatusFinal(string status)
        {
            // The comparison is ordinal and case-sensitive against the enum names, so "signed"
            // does not count as final. A null status throws.
            if (status.Equals(UserAgreementStatusType.SIGNED.ToString()) ||
                status.Equals(UserAgreementStatusType.RECALLED.ToString()) ||
                status.Equals(UserAgreementStatusType.APPROVED.ToString()) ||
                status.Equals(UserAgreementStatusType.EXPIRED.ToString()) ||
                status.Equals(UserAgreementStatusType.FORM_FILLED.ToString()) ||
                status.Equals(UserAgreementStatusType.ACKNOWLEDGED.ToString()) ||
                status.Equals(UserAgreementStatusType.ACCEPTED.ToString()) ||
                status.Equals(UserAgreementStatusType.DELIVERED.ToString())
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for the completed statuses. Unlike IsStatusFinal, RECALLED and EXPIRED are
        /// excluded, so those agreements are final but have no download.
        /// </summary>
        public static bool IsAgreementDownloadApplicable(string status)
        {
            if (status.Equals(UserAgreementStatusType.SIGNED.ToString()) ||
                status.Equals(UserAgreementStatusType.APPROVED.ToString()) ||
                status.Equals(UserAgreementStatusType.FORM_FILLED.ToString()) ||
                status.Equals(UserAgreementStatusType.ACKNOWLEDGED.ToString()) ||
                status.Equals(UserAgreementStatusType.ACCEPTED.ToString()) ||
                status.Equals(UserAgreementStatusType.DELIVERED.ToString()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create a AgreementInfo object from the fetched AgreementItem information
        /// </summary>
        /// <param name="agreementItem"></param>
        public static AgreementInfo createAgreementObject(AgreementItem agreementItem)
        {
            // Copies the agreement fields one by one into the info object. Participants is
            // assigned by reference, not copied element by element.
            return new AgreementInfo
                {
                    ExternalId = agreementItem.ExternalId,
                    AgreementId = agreementItem.AgreementId,
                    Sender = agreementItem.Sender,
                    Status = agreementItem.Status,
                    ListId = agreementItem.ListId,
                    AgreementSent = agreementItem.AgreementSent,
                    AgreementName = agreementItem.AgreementName,
                    AgreementFolder = agreementItem.AgreementFolder,
                    DisplayDate = agreementItem.DisplayDate,
                    ListItemId = agreementItem.ListItemId,
                    ListItemGuid = agreementItem.ListItemGuid,
                    IsSourceCustomList = agreementItem.IsSourceCustomList,
                    IsStatusFinal = agreementItem.IsStatusFinal,
                    SiteId = agreementItem.SiteId,
                    Participants = agreementItem.Participants
                };
        }

        /// <summary>
        /// True when the URL's host belongs to the signing service: it is the host of the account's
        /// API access point, or shares that host's domain as GetSubDomain gives it, so
        /// "secure.na1.example.com" passes for "api.na1.example.com". Without a stored access point
        /// nothing passes.
        /// </summary>
        public static bool IsAdobeSignUrl(SPWeb spWeb, Uri url)
        {
            Uri accessPoint;
            if (!Uri.TryCreate(new AccountSettingManager(spWeb).GetAccountSetting().ApiAccessPoint, UriKind.Absolute, out accessPoint))
            {
                return false;
            }
            return String.Equals(GetSubDomain(url) ?? url.Host, GetSubDomain(accessPoint) ?? accessPoint.Host, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetSubDomain(Uri url)
        {
            // Only DNS host names are handled. IP addresses and other host types return null.
            if (url.HostNameType == UriHostNameType.Dns)
            {
                string host = url.Host;
                // A host needs at least three labels. "shop.test" has two, so it returns null.
                if (host.Split('.').Length > 2)
                {
                    int lastIndex = host.LastIndexOf(".");
                    int index = host.LastIndexOf(".", lastIndex - 1);
                    return host.Substring(index);
                }
            }
            return null;
        }

        /// <summary>
        /// this method returns relaive url of a list item identified by its id
        /// </summary>
        /// <returns></returns>
        public static String getItemFolderURL(SPWeb web, string ListId, int itemId)
        {
            // The method returns the folder that contains the item's file, not the file's own URL.
            String spFileRelativeUrl = null;
            try
            {
                SPList list = web.Lists.GetList(new Guid(ListId), false);
                SPListItem spItem = list.GetItemById(itemId);

                // Items without a file, such as plain list items or folders, are rejected with an
                // application exception.
                if (spItem == null || spItem.File == null)
                {
                    AdobeSignDiagnosticsService.LogError("Invalid Sharepoint File passed");
                    throw new ApplicationException(ApplicationExceptionCode.INVALID_DOCUMENT_SELECTED);
                }
                spFileRelativeUrl = spItem.File.ParentFolder.ServerRelativeUrl;
            }
            catch (ApplicationException e)
            {
                // Application exceptions raised above go to the shared handler.
                ExceptionUtility.handleException(e, true);
            }
            catch
            {
                // Any other failure, such as a malformed GUID or an unknown list or item, is
                // logged and redirected to the localized error page. The URL stays null on these
                // paths.
                AdobeSignDiagnosticsService.LogMessage(string.Format("Invalid  ListId {0} or itemid {1}", ListId, itemId));
                SPUtility.TransferToErrorPage(GetLocalizedString("INVALID_LIST_OR_ITEM_ID", CultureInfo.CurrentUICulture.LCID));
            }

            return spFileRelativeUrl;
        }

        /// <summary>
        /// Create a permission level with specified level name, level description and base permissions
        /// </summary>
        /// <param name="site"> SPSite object of the current scope</param>
        /// <param name="levelName">name of the permission level to be created</param>
        /// <param name="levelDescription">description of the permission level to be created</param>
        /// <param name="basePermissions">base permissions for the permission level to be created</param>
        public static void CreatePermissionLevel(SPSite site, string levelName, string levelDescription, SPBasePermissions basePermissions)
        {
            // Without both a name and a description nothing is created, and only an error is
            // logged.
            if (String.IsNullOrEmpty(levelName) || String.IsNullOrEmpty(levelDescription))
            {
                AdobeSignDiagnosticsService.LogError("Permission Level name or description is empty!");
                return;
            }

            SPRoleDefinition permissionLevelDefinition = new SPRoleDefinition();
            permissionLevelDefinition.Name = levelName;
            permissionLevelDefinition.Description = levelDescription;
            permissionLevelDefinition.BasePermissions = basePermissions;

            try
            {
                // The level is added to the root web and that web is saved. Any failure from Add
                // or Update is logged and swallowed, so the caller cannot tell whether the level
                // exists.
                site.RootWeb.RoleDefinitions.Add(permissionLevelDefinition);
                site.RootWeb.Update();
                AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully created {0} permission level.", levelName));
            }
            catch (System.Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in creating {0} permission level. {1}", levelName, ex.Message));
            }
        }

        /// <summary>
        /// Delete the specified permission level
        /// </summary>
        /// <param name="site"> SPSite object of the current scope</param>
        /// <param name="levelName">name of the permission level to be deleted</param>
        public static void DeletePermissionLevel(SPSite site, string levelName)
        {
            try
            {
                // The level is deleted by name from the root web's role definitions.
                site.RootWeb.RoleDefinitions.Delete(levelName);
                site.AllowUnsafeUpdates = true;
                site.RootWeb.Update();
                AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully deleted {0} permission level.", levelName));
            }
            catch (System.Exception ex)
            {
                // Failures, including a name that does not exist, are only logged.
                AdobeSignDiagnosticsService.LogError(string.Format("Error in deleting {0} permission level. {1}", levelName, ex.Message));
            }
        }

        /// <summary>
        /// Assign custom permission to the specified list item
        /// </summary>
        /// <param name="web"> SPWeb object of the current scope</param>
        /// <param name="listName">name of the list whose read and write security is being assigned the custom permission</param>
        public static void AssignListItemPermissions(SPWeb web, string listName)
        {
            SPList list = web.Lists.TryGetList(listName);
            try
            {
                // A missing list is logged as an error below and is not treated as an exception.
                if (list != null)
                {
                    /*
                     * add readsecurity and writesecurity custom permission
                     * read security - 1 : read access to all items
                     * write security - 1 : write access to all items
                     * read security - 2 : read access to only created items
                     * write security - 2 : write access to only created items
                     */
                    list.ReadSecurity = 2;
                    // Both settings are saved together by the single Update call that follows.
                    list.WriteSecurity = 2;
                    list.Update();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully enforced default list item permissions on {0} list.", listName));
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error enforcing default list item permissions on {0} list.", listName));
                }
            }
            catch (System.Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error enforcing default list item permissions on {0} list. {1}", listName, ex.Message));
            }
        }

        /// <summary>
        /// Assign a custom created permission level to the specified group
        /// </summary>
        /// <param name="web"> SPWeb object of the current scope</param>
        /// <param name="groupName">name of the group to assign the custom permission level to</param>
        /// <param name="permissionLevel">name of the permission level to be assigned to the group</param>
        public static void AssignPermissionsToGroups(SPWeb web, string groupName, string permissionLevel)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // The group must already be in the web's groups and already hold a role
                    // assignment there. Otherwise the lookup throws and the outer catch logs it.
                    SPRoleAssignment groupRoleAssignment = web.RoleAssignments.GetAssignmentByPrincipal(web.Groups[groupName]);
                    // The permission level is added to the group's existing bindings. Levels the
                    // group already has are kept.
                    groupRoleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions[permissionLevel]);
                    groupRoleAssignment.Update();
                    web.Update();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Sucessfully assigned {0} to group {1}.", permissionLevel, groupName));
                });
            }
            catch (System.Exception ex)
            {
                // This catch surrounds the elevated call, so errors thrown inside the delegate are
                // logged here.
                AdobeSignDiagnosticsService.LogError(string.Format("Error in assigning {0} to group {1}. {2}", permissionLevel, groupName, ex.Message));
            }
        }

        /// <summary>
        /// Remove any unique permissions and set the list item permissions to inherit from its parent web
        /// This is required when upgrading a previously installed AdobeSign Admin list as 
        /// when RoleAssignment.Add() is called, numerous break role inheritances are performed and 
        /// the admin list items unique permissions are broken
        /// </summary>
        /// <param name="web"> SPWeb object of the current scope</param>
        /// <param name="listName">name of the list whose permissions are reset</param>
        public static void ResetListPermissions(SPWeb web, string listName)
        {
            try
            {
                SPList list = web.Lists.TryGetList(listName);
                if (list != null)
                {
                    // Removes the list's unique role assignments so the list inherits permissions
                    // from the web again. This undoes what AssignGroupPermissionsForList sets up.
                    list.ResetRoleInheritance();
                    list.Update();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Permissions Reset for {0} list is successful.", listName));
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in clearing permissions on {0} list.", listName));
                }
            }
            catch (System.Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in clearing permissions on {0} list. {1}", listName, ex.Message));
            }
        }

        /// <summary>
        /// Helper method to create a custom list based on the parameters passed
        /// </summary>
        /// <param name="web"> SPWeb object of the current scope</param>
        /// <param name="listName">Name of the list to be created</param>
        /// <param name="description">Description of the list to be created</param>
        /// <param name="templateType">Template type of the list to be created</param>
        /// <param name="fields">Collection of fields in the list as key value pairs and their datatype that needs to be added</param>
        /// <param name="hidden">Boolean flag to determine whether the list needs to be hidden or not</param>
        /// <param name="quickLaunch">Boolean flag to determine whether the list needs to appear in the quick launch menu or not</param>
        public static void createCustomList(SPWeb web, string listName, string description, SPListTemplateType templateType, Dictionary<string, SPFieldType> fields, bool hidden, bool quickLaunch)
        {
            try
            {
                // If a list with this name already exists, adding it throws and the catch below
                // logs it. In that case no fields or flags are applied.
                AdobeSignDiagnosticsService.LogMessage(string.Format("Creating {0} list.", listName));
                //creates list and sub web is updated
                web.Lists.Add(listName, description, templateType);

                //update to parent web
                web.Update();
                // The list is fetched again by name so its flags and fields can be changed.
                SPList list = web.Lists.TryGetList(listName);
                if (list != null)
                {
                    list.Hidden = hidden;
                    list.OnQuickLaunch = quickLaunch;
                    SPFieldCollection fieldCollection = list.Fields;
                    foreach (string field in fields.Keys)
                    {
                        // Each field is added by display name with the given type and marked
                        // required.
                        fieldCollection.Add(field, fields[field], true);
                    }
                    // The hidden flag, the quick launch flag and the new fields are all saved by
                    // this single Update.
                    list.Update();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully created {0} list.", listName));
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in fetching {0} list object", listName));
                }
            }
            catch (System.Exception ex)
            {
                // Errors raised after the list was created, such as a null field map, are also
                // logged here, which can leave the new list without its fields.
                AdobeSignDiagnosticsService.LogError(string.Format("Error in creating {0} list. {1}", listName, ex.Message));
            }
        }

        /// <summary>
        /// Helper method to change the datatype of list fields of an existing list with new fields
        /// </summary>
        /// <param name="web"> SPWeb object of the current scope</param>
        /// <param name="listName">Name of the list containing the fields whose datatypes need to be changed</param>
        /// <param name="fields">Collection of fields in the list as key value pairs and their datatype</param>
        public static void ChangeListFieldsDataType(SPWeb web, string listName, Dictionary<string, SPFieldType> fields)
        {
            // A null web, an empty list name or a null field map makes the method return silently,
            // without logging.
            if(web == null || String.IsNullOrEmpty(listName) || fields == null)
            {
                return;
            }

            AdobeSignDiagnosticsService.LogMessage(string.Format("Started changing datatypes of fields for {0} list", listName));
            SPList list = web.Lists.TryGetList(listName);
            if (list != null)
            {
                SPFieldCollection fieldCollection = list.Fields;

                // Each field has its own try block, so one missing or unconvertible field does not
                // stop the fields after it.
                foreach (string field in fields.Keys)
                {
                    try
                    {
                        // Fields are looked up by display name, and the indexer throws for an
                        // unknown name, which the catch logs.
                        SPField fieldObj = fieldCollection[field];
                        fieldObj.Type = fields[field];
                        // Each field is saved on its own. The list itself is not updated here.
                        fieldObj.Update();
                    }
                    catch (System.Exception ex)
                    {
                        AdobeSignDiagnosticsService.LogError(string.Format("Error in setting datatype of field {0}. {1}", field, ex.Message));
                    }
                }

                AdobeSignDiagnosticsService.LogMessage(string.Format("Completed changing datatype of fields for {0} list.", listName));
            }
            else
            {
                // A missing list is logged, and nothing is changed.
                AdobeSignDiagnosticsService.LogError(string.Format("Error in fetching {0} list object", listName));
            }
        }
    }
}
