/*
 * Hooks the add-on into the SharePoint feature lifecycle of one site collection. Activation
 * creates the lists on the root web, adds the groups, configures permissions, edits list settings,
 * enables large template mappings and registers the status-update timer job. Deactivation removes
 * the groups, the lists and both permission levels, then deletes the job unless another site
 * collection still has the feature. Upgrades are chosen by action name. All the real work is done
 * by the utility classes, with progress logged through AdobeSignDiagnosticsService.
 */
#region

using System;
using System.Runtime.InteropServices;
using Adobe.SharePoint.Feature;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;

#endregion

namespace SharepointOnpremSolution.Features.AdobeSign
{
    /// <summary>
    ///     This class handles events raised during feature activation, deactivation, installation, uninstallation, and
    ///     upgrade.
    /// </summary>
    /// <remarks>
    ///     The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("39f2b492-3bca-404c-b379-63c8abb95207")]
    public class AdobeSignEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// The feature's parent is taken as the site collection, and every step works on it or on
        /// its root web. Nothing here undoes earlier steps if a later one throws, so a failed
        /// activation can leave lists or groups behind.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var currentSite = properties.Feature.Parent as SPSite;
            AdobeSignDiagnosticsService.LogMessage(
                string.Format("Preparing Activation for Adobe Sign Feature on site {0}", currentSite.Url));
            FeatureUtils.CreateLists(currentSite.RootWeb);
            FeatureUtils.addAdobeSignGroups(currentSite);
            FeatureUtils.configurePermissions(currentSite);
            FeatureUtils.editListSettings(currentSite);
            FeatureUtils.EnableLargeTemplateMappings(currentSite.RootWeb);
            AdobeSignDiagnosticsService.LogMessage(
                string.Format("Registering Adobe Sign Automatic Status Update Timer Job "));
            TimerJobUtils.registerTimerJob(currentSite);
            AdobeSignDiagnosticsService.LogMessage(
                string.Format("Activation preparation for Adobe Sign Feature finished on site {0}", currentSite.Url));
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            var currentSite = properties.Feature.Parent as SPSite;
            FeatureUtils.removeAdobeSignGroups(currentSite);
            ListUtils.RemoveAllAdobeSignList(currentSite.RootWeb);
            AppUtils.DeletePermissionLevel(currentSite, Constants.USER_PERMISSION_LEVEL);
            AppUtils.DeletePermissionLevel(currentSite, Constants.ADMIN_PERMISSION_LEVEL);
            // One timer job serves every site collection with the feature, so only the last
            // deactivation deletes it; earlier ones return here after their own cleanup.
            if (TimerJobUtils.IsFeatureActivatedOnMultipleSiteCollection(currentSite))
            {
                AdobeSignDiagnosticsService.LogMessage(
                    string.Format("Timer job running on site collections so dont delete it"));
                return;
            }
            TimerJobUtils.deleteTimerJob(currentSite);
        }

        /// <summary>
        /// Install and uninstall do no work; all provisioning happens in activation and
        /// deactivation.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName,
            System.Collections.Generic.IDictionary<string, string> parameters)
        {
            var currentSite = properties.Feature.Parent as SPSite;
            AdobeSignDiagnosticsService.LogMessage(string.Format("Starting Upgrade on {0}", currentSite.Url));
            // The action name comes from the feature's upgrade definition and picks the branch; an
            // unknown name falls to the default, which only logs.
            switch (upgradeActionName)
            {
                case "Upgrade_v4_1_0_0":
                    AdobeSignDiagnosticsService.LogMessage(
                        string.Format("Starting Feature Upgrade for {0}", properties.Feature.Definition.Version));
                    // These activation steps run again on a site that is already set up, so they
                    // must keep working when the lists and permissions already exist; groups and
                    // the timer job are left as they are.
                    FeatureUtils.CreateLists(currentSite.RootWeb);
                    // ResetPermissions must stay ahead of configurePermissions, so that the
                    // configuration is the last thing applied.
                    FeatureUtils.ResetPermissions(currentSite.RootWeb);
                    FeatureUtils.configurePermissions(currentSite);
                    FeatureUtils.editListSettings(currentSite);
                    FeatureUtils.EnableLargeTemplateMappings(currentSite.RootWeb);
                    AdobeSignDiagnosticsService.LogMessage(
                        string.Format("Feature Upgrade finished for {0}", properties.Feature.Definition.Version));
                    break;

                // This action only logs; it changes nothing on the site.
                case "Upgrade_v4_1_0_0_to_v4_1_5_0":
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Feature Upgrade successful for {0}",
                        properties.Feature.Definition.Version));
                    break;

                default:
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Default Case Executed!"));
                    break;
            }
            AdobeSignDiagnosticsService.LogMessage(string.Format("Upgrade Finished on {0}", currentSite.Url));
        }
    }
}
