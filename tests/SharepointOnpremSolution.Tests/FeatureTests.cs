/*
 * Checks what the feature leaves on a site by issuing text commands through TestSite or LocalFarm
 * and matching the text the show command returns for groups, permission levels, web permissions,
 * lists, timer jobs and features. List cuts a single list's block out of that text, and the
 * binding strings built from Constants give the exact tail its permissions line must have. The
 * tests cover a new TestSite, turning the feature off on two sites in turn, and which upgrade name
 * repairs damaged lists while keeping their items.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using Xunit;

namespace SharepointOnpremSolution.Tests
{
    /// <summary>Feature activation, deactivation and upgrade, as SharePoint runs them.</summary>
    public class FeatureTests
    {
        /// <summary>
        /// User lists must show read and write security 2 with both group bindings; admin lists
        /// must show security 1 with the admin binding alone.
        /// </summary>
        private static readonly string[] UserLists = { Constants.PERSONAL_SETTING_LIST_NAME, Constants.AGREEMENT_LIST_NAME, Constants.REMEMBER_SELECTION_LIST_NAME };
        private static readonly string[] AdminLists = { Constants.ACCOUNT_SETTING_LIST_NAME, Constants.MERGE_MAPPING_LIST_NAME, Constants.DATA_MAPPING_LIST_NAME, Constants.USER_INFO_LIST_NAME, Constants.STORAGE_LIST_NAME };
        private static readonly string Admin = Constants.ADMIN_GROUP, User = Constants.USER_GROUP;
        /// <summary>
        /// Each tail starts with "permissions: ", so EndsWith holds only when the whole permissions
        /// line is exactly these bindings in this order, admin first; an extra binding, like the
        /// stray Contribute one in the upgrade test, makes it fail.
        /// </summary>
        private static readonly string AdminBinding = "permissions: " + Admin + " = " + Constants.ADMIN_PERMISSION_LEVEL;
        private static readonly string BothBindings = AdminBinding + "; " + User + " = " + Constants.USER_PERMISSION_LEVEL;

        /// <summary>The show line of a list, its fields and its permissions.</summary>
        private static string List(string show, string title)
        {
            // With Multiline, ^ and $ match at line breaks and . never crosses a newline, so the
            // match is exactly the list line and its fields and permissions lines; a missing list
            // gives null, which fails the assertions that use it.
            Match match = Regex.Match(show, "^  list " + title + " \\((.*)\\)\n    fields: (.*)\n    permissions: (.*)$", RegexOptions.Multiline);
            return match.Success ? match.Value : null;
        }

        [Fact]
        public void ActivationProvisionsListsGroupsPermissionsAndTheTimerJob()
        {
            using (TestSite site = new TestSite())
            {
                string show = site.Run("show");
                // The admin group line ends right after its colon, so that group must have no
                // members, while the user group must list exactly one login.
                Assert.Contains("group " + Admin + ": \n", show);
                Assert.Contains("group " + User + ": contoso\\alice\n", show);
                // Casting to ulong makes {1:X} print the mask as uppercase hex without leading
                // zeros; the trailing space keeps a longer mask with the same leading digits from
                // matching.
                Assert.Contains(string.Format("permission level {0}: 0x{1:X} ", Constants.ADMIN_PERMISSION_LEVEL, (ulong)Constants.adminLevelBasePermissions), show);
                Assert.Contains(string.Format("permission level {0}: 0x{1:X} ", Constants.USER_PERMISSION_LEVEL, (ulong)Constants.userLevelBasePermissions), show);
                Assert.Contains(string.Format("web permissions: {0} = Read, {1}; {2} = Read, {3}\n", Admin, Constants.ADMIN_PERMISSION_LEVEL, User, Constants.USER_PERMISSION_LEVEL), show);
                foreach (string list in UserLists)
                {
                    Assert.Contains("hidden, read security 2, write security 2)", List(show, list));
                    Assert.EndsWith(BothBindings, List(show, list));
                }
                foreach (string list in AdminLists)
                {
                    Assert.Contains("hidden, read security 1, write security 1)", List(show, list));
                    Assert.EndsWith(AdminBinding, List(show, list));
                }
                Assert.Contains("ListColumnFields:Note", List(show, "AdobeSignDataMapping"));
                Assert.Contains("AgreementFields:Note", List(show, "AdobeSignMergeMapping"));
                Assert.Contains("LoginName:Text, CustomListId:Text, DocumentRelativeURL:Note", List(show, "AdobeSignRememberSelection"));
                Assert.Contains("SharePointUser:User", List(show, "AdobeSignUserInfo"));
                Assert.Contains("timer job " + Constants.TIMER_JOB_NAME + " \"" + Constants.TIMER_JOB_DISPLAY_NAME + "\" daily between 00:00:00 and 03:59:59, last run never", show);
                Assert.Contains("feature 320edaae-2084-425e-9c6c-1ada2e1f8155 E-Signature 4.1.5.0", show);
            }
        }

        [Fact]
        public void DeactivationRemovesEverythingButAJobAnotherSiteStillUses()
        {
            using (TestSite site = new TestSite())
            {
                // The feature is also activated on /sites/other before being deactivated on
                // /sites/contracts: that site loses its groups, levels, feature lists and feature,
                // while the Vendors list and the timer job, still needed by the other site, stay
                // until that site deactivates too.
                site.Run("site /sites/other");
                site.Run("activate");
                site.Run("use /sites/contracts");
                site.Run("deactivate");
                string show = site.Run("show");
                Assert.DoesNotContain("group ", show);
                Assert.DoesNotContain("permission level " + Constants.ADMIN_PERMISSION_LEVEL, show);
                Assert.DoesNotContain("permission level " + Constants.USER_PERMISSION_LEVEL, show);
                Assert.DoesNotContain("list " + Constants.AGREEMENT_LIST_NAME, show);
                // The web permissions line stays but holds no bindings.
                Assert.Contains("web permissions: \n", show);
                Assert.DoesNotContain("feature ", show);
                Assert.Contains("list Vendors", show);
                Assert.Contains("timer job " + Constants.TIMER_JOB_NAME, show);

                site.Run("use /sites/other");
                site.Run("deactivate");
                Assert.DoesNotContain("timer job", site.Run("show"));
            }
        }

        [Fact]
        public void UpgradeResetsAndReappliesPermissionsOnExistingLists()
        {
            // The damage is made directly: a Contribute binding for the user group on the account
            // setting list, inherited permissions on the agreement list and a Text
            // ListColumnFields; broken keeps the show text after it.
            SPWeb web = LocalFarm.NewSite();
            LocalFarm.Run("item AdobeSignAgreement ExternalId=kept");
            SPList accountSetting = web.Lists["AdobeSignAccountSetting"];
            SPRoleAssignment stray = new SPRoleAssignment(web.SiteGroups[Constants.USER_GROUP]);
            stray.RoleDefinitionBindings.Add(web.RoleDefinitions["Contribute"]);
            accountSetting.RoleAssignments.Add(stray);
            web.Lists["AdobeSignAgreement"].ResetRoleInheritance();
            web.Lists["AdobeSignDataMapping"].Fields["ListColumnFields"].Type = SPFieldType.Text;
            string broken = LocalFarm.Run("show");

            // Neither the other upgrade name nor an unknown one may change anything in the show
            // text.
            LocalFarm.Run("upgrade Upgrade_v4_1_0_0_to_v4_1_5_0");
            Assert.Equal(broken, LocalFarm.Run("show"));
            LocalFarm.Run("upgrade Upgrade_unknown");
            Assert.Equal(broken, LocalFarm.Run("show"));

            LocalFarm.Run("upgrade Upgrade_v4_1_0_0");
            string show = LocalFarm.Run("show");
            // After Upgrade_v4_1_0_0 the bindings and the Note field type are back, and the item
            // added first is still there as the only item.
            Assert.EndsWith(AdminBinding, List(show, Constants.ACCOUNT_SETTING_LIST_NAME));
            Assert.EndsWith(BothBindings, List(show, Constants.AGREEMENT_LIST_NAME));
            Assert.Contains("ListColumnFields:Note", List(show, "AdobeSignDataMapping"));
            Assert.Equal("kept", new Adobe.SharePoint.List.Manager.AgreementManager(web).GetAgreement("kept").ExternalId);
            Assert.Equal(1, web.Lists["AdobeSignAgreement"].Items.Count);
        }
    }
}
