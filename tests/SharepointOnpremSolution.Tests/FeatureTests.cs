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
        private static readonly string[] UserLists = { "AdobeSignPersonalSetting", "AdobeSignAgreement", "AdobeSignRememberSelection" };
        private static readonly string[] AdminLists = { "AdobeSignAccountSetting", "AdobeSignMergeMapping", "AdobeSignDataMapping", "AdobeSignUserInfo", "AdobeSignStorageSetting" };

        /// <summary>The show line of a list, its fields and its permissions.</summary>
        private static string List(string show, string title)
        {
            Match match = Regex.Match(show, "^  list " + title + " \\((.*)\\)\n    fields: (.*)\n    permissions: (.*)$", RegexOptions.Multiline);
            return match.Success ? match.Value : null;
        }

        [Fact]
        public void ActivationProvisionsListsGroupsPermissionsAndTheTimerJob()
        {
            using (TestSite site = new TestSite())
            {
                string show = site.Run("show");
                Assert.Contains("group Adobe Sign Admin: \n", show);
                Assert.Contains("group Adobe Sign User: contoso\\alice\n", show);
                Assert.Contains(string.Format("permission level Adobe Sign Admin: 0x{0:X} ", (ulong)Constants.adminLevelBasePermissions), show);
                Assert.Contains(string.Format("permission level Adobe Sign User: 0x{0:X} ", (ulong)Constants.userLevelBasePermissions), show);
                Assert.Contains("web permissions: Adobe Sign Admin = Read, Adobe Sign Admin; Adobe Sign User = Read, Adobe Sign User\n", show);
                foreach (string list in UserLists)
                {
                    Assert.Contains("hidden, read security 2, write security 2)", List(show, list));
                    Assert.EndsWith("permissions: Adobe Sign Admin = Adobe Sign Admin; Adobe Sign User = Adobe Sign User", List(show, list));
                }
                foreach (string list in AdminLists)
                {
                    Assert.Contains("hidden, read security 1, write security 1)", List(show, list));
                    Assert.EndsWith("permissions: Adobe Sign Admin = Adobe Sign Admin", List(show, list));
                }
                Assert.Contains("ListColumnFields:Note", List(show, "AdobeSignDataMapping"));
                Assert.Contains("AgreementFields:Note", List(show, "AdobeSignMergeMapping"));
                Assert.Contains("LoginName:Text, CustomListId:Text, DocumentRelativeURL:Note", List(show, "AdobeSignRememberSelection"));
                Assert.Contains("SharePointUser:User", List(show, "AdobeSignUserInfo"));
                Assert.Contains("timer job Adobe Sign Auto Status Update Timer Job \"Adobe Sign Automatic Status Update Timer Job\" daily between 00:00:00 and 03:59:59, last run never", show);
                Assert.Contains("feature 320edaae-2084-425e-9c6c-1ada2e1f8155 E-Signature 4.1.5.0", show);
            }
        }

        [Fact]
        public void DeactivationRemovesEverythingButAJobAnotherSiteStillUses()
        {
            using (TestSite site = new TestSite())
            {
                site.Run("site /sites/other");
                site.Run("activate");
                site.Run("use /sites/contracts");
                site.Run("deactivate");
                string show = site.Run("show");
                Assert.DoesNotContain("group ", show);
                Assert.DoesNotContain("permission level Adobe Sign", show);
                Assert.DoesNotContain("list AdobeSign", show);
                Assert.Contains("web permissions: \n", show);
                Assert.DoesNotContain("feature ", show);
                Assert.Contains("list Vendors", show);
                Assert.Contains("timer job Adobe Sign Auto Status Update Timer Job", show);

                site.Run("use /sites/other");
                site.Run("deactivate");
                Assert.DoesNotContain("timer job", site.Run("show"));
            }
        }

        [Fact]
        public void UpgradeResetsAndReappliesPermissionsOnExistingLists()
        {
            SPWeb web = LocalFarm.NewSite();
            LocalFarm.Run("item AdobeSignAgreement ExternalId=kept");
            SPList accountSetting = web.Lists["AdobeSignAccountSetting"];
            SPRoleAssignment stray = new SPRoleAssignment(web.SiteGroups[Constants.USER_GROUP]);
            stray.RoleDefinitionBindings.Add(web.RoleDefinitions["Contribute"]);
            accountSetting.RoleAssignments.Add(stray);
            web.Lists["AdobeSignAgreement"].ResetRoleInheritance();
            web.Lists["AdobeSignDataMapping"].Fields["ListColumnFields"].Type = SPFieldType.Text;
            string broken = LocalFarm.Run("show");

            LocalFarm.Run("upgrade Upgrade_v4_1_0_0_to_v4_1_5_0");
            Assert.Equal(broken, LocalFarm.Run("show"));
            LocalFarm.Run("upgrade Upgrade_unknown");
            Assert.Equal(broken, LocalFarm.Run("show"));

            LocalFarm.Run("upgrade Upgrade_v4_1_0_0");
            string show = LocalFarm.Run("show");
            Assert.EndsWith("permissions: Adobe Sign Admin = Adobe Sign Admin", List(show, "AdobeSignAccountSetting"));
            Assert.EndsWith("permissions: Adobe Sign Admin = Adobe Sign Admin; Adobe Sign User = Adobe Sign User", List(show, "AdobeSignAgreement"));
            Assert.Contains("ListColumnFields:Note", List(show, "AdobeSignDataMapping"));
            Assert.Equal("kept", new Adobe.SharePoint.List.Manager.AgreementManager(web).GetAgreement("kept").ExternalId);
            Assert.Equal(1, web.Lists["AdobeSignAgreement"].Items.Count);
        }
    }
}
