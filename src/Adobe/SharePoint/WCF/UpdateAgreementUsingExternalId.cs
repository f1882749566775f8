/*
 * Serves a WCF call that refreshes one agreement's stored status on demand, looked up by its
 * external id. It finds the agreement item through AgreementManager on the site's root web, opens
 * the sub-site recorded on the item, runs one update at once and schedules a second after
 * STATUS_REFRESH_DELAY. It then returns an AgreementInfo built from the item. An unknown id is
 * logged and answered with null.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Threading.Tasks;
namespace Adobe.SharePoint.WCF
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public sealed class UpdateAgreementUsingExternalId : IUpdateAgreementUsingExternalId
    {
        /// <summary>
        /// Gets updated status of the agreements 
        /// </summary>
        /// <param name="externalId">Agreement External Id</param>
        /// <returns>AgreementInfo Object</returns>
        public AgreementInfo UpdateAgreementStatusUsingExternalId(string externalId)
        {
            // The id is HTML-encoded before the lookup and the logging, so the stored external id
            // must match the encoded form; ids without HTML special characters pass through
            // unchanged.
            externalId = SPHttpUtility.HtmlEncode(externalId);
            
            SPWeb web = SPContext.Current.Site.RootWeb;
            AgreementManager agreementManager = new AgreementManager(web);
            AgreementItem agreementItem = agreementManager.GetAgreement(externalId);
            if (agreementItem != null)
            {
                AdobeSignDiagnosticsService.LogMessage(String.Format("Fetching agreement item corresponding to the external id :  {0} ",externalId));
                // SiteId holds the web's GUID as text, and a malformed value makes new Guid throw
                // before any update runs.
                using (SPWeb currentWeb = web.Site.OpenWeb(new Guid(agreementItem.SiteId)))
                {
                    // The immediate update passes false as its last argument, and the delayed one
                    // passes true.
                    AgreementUtils.UpdateAgreement(web, currentWeb, agreementItem,false);
                    try
                    {
                         // Task.Delay returns at once, so the reply goes out without waiting. The
                         // continuation runs on a pool thread after 15,000 ms, when this request's
                         // webs are disposed, so it opens the site collection and the agreement's
                         // web again; its exceptions are not observed here.
                         Guid siteId = web.Site.ID;
                         Task.Delay(ApiConfiguration.STATUS_REFRESH_DELAY).ContinueWith(t => {
                             using (SPSite delayedSite = new SPSite(siteId))
                             using (SPWeb delayedWeb = delayedSite.OpenWeb(new Guid(agreementItem.SiteId)))
                             {
                                 AgreementUtils.UpdateAgreement(delayedSite.RootWeb, delayedWeb, agreementItem, true);
                             }
                         });
                    }
                    catch (Exception ex)
                    {
                        // This catch covers only the scheduling; failures inside the delayed
                        // update never reach it.
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Error while starting new thread to update agreeement with external id {0}.{1}",agreementItem.ExternalId,ex.Message));
                    }
                }
                // Maps the item after the immediate update, without waiting for the delayed one.
                return AppUtils.createAgreementObject(agreementItem);
            }
            else
            {
                AdobeSignDiagnosticsService.LogError(String.Format(" No agreement item exists for the external id : {0}",externalId));
                return null;
            }
        }
    }
}
