/*
 * Creates and removes the add-in's SharePoint groups in a site collection. A new group is owned by
 * the root web's current user and gets read access to the root web, so that it holds the role
 * assignment there that AppUtils.AssignPermissionsToGroups extends. Failures are logged, not
 * thrown, so one group's failure does not stop the other.
 */
using System;
using Adobe.Sign.Logging;
using Microsoft.SharePoint;

namespace Adobe.Sign.Groups
{
    public class SharepointGroups
    {
        private readonly SPSite site;

        public SharepointGroups(SPSite site)
        {
            this.site = site;
        }

        public void createGroup(SPSite site, string groupName, string description)
        {
            try
            {
                SPWeb web = site.RootWeb;
                web.SiteGroups.Add(groupName, web.CurrentUser, null, description);
                SPRoleAssignment roleAssignment = new SPRoleAssignment(web.SiteGroups[groupName]);
                roleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions.GetByType(SPRoleType.Reader));
                web.RoleAssignments.Add(roleAssignment);
                web.Update();
                AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully created group {0}.", groupName));
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in creating group {0}. {1}", groupName, ex.Message));
            }
        }

        public void removeGroup(SPSite site, string groupName)
        {
            try
            {
                site.RootWeb.SiteGroups.Remove(groupName);
                AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully removed group {0}.", groupName));
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in removing group {0}. {1}", groupName, ex.Message));
            }
        }
    }
}
