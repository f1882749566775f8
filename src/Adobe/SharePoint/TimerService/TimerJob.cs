/*
 * Refreshes, on a schedule, every sent agreement that is not yet final across one web application.
 * Execute first checks the job definitions that share this job's display name. It stops when any
 * of them last ran fewer than ApiConfiguration.MINIMUM_MINUTE_DIFFERENCE minutes ago. Otherwise it
 * visits each site collection where the feature is active and gets the pending agreements from
 * AgreementManager on the root web. It passes them to updateStatus, which opens each agreement's
 * own web for AgreementUtils.UpdateAgreement.
 */
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using Adobe.SharePoint.Profile;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using Adobe.Sign.Logging;
using Adobe.Sign.Api;
using System.Net.Mail;

namespace Adobe.SharePoint.TimerService
{
    class TimerJob : SPJobDefinition
    {
        /// <summary>
        /// Parameterless constructor that SharePoint needs to rebuild the persisted job; it sets no
        /// title.
        /// </summary>
        public TimerJob()
        {
        }

        /// <summary>
        /// The title set here is the display name that Execute later matches among the
        /// application's jobs.
        /// </summary>
        public TimerJob(string jobName, SPWebApplication webapp) : base(jobName, webapp, null, SPJobLockType.ContentDatabase) 
        {
            this.Title = Constants.TIMER_JOB_DISPLAY_NAME;
        }

        /// <summary>
        /// Returning true allows updates to this persisted job beyond the default access check.
        /// </summary>
        protected override bool HasAdditionalUpdateAccess()
        {
            return true;
        }

        public override void Execute(Guid targetInstanceId)
        {
            // targetInstanceId is unused; the parent web application decides which site
            // collections are visited.
            SPWebApplication webApp = this.Parent as SPWebApplication;

            //To avoid triggering the timer job more than once, a minimum time difference between runs is required
            foreach (SPJobDefinition job in webApp.JobDefinitions)
            {
                if (job.DisplayName == Constants.TIMER_JOB_DISPLAY_NAME)
                {
                    DateTime currentTime = DateTime.Now;
                    DateTime lastRunTime = job.LastRunTime;
                    AdobeSignDiagnosticsService.LogMessage(String.Format("Current time is {0} and last runtime of timer job is {1} ", currentTime , lastRunTime));
                    // Example: a last run at 10:00 and a current time of 10:03 give 3.0 minutes,
                    // which ends the run whenever the minimum is above 3.
                    TimeSpan differenceInTime = currentTime - lastRunTime;
                    double differenceInMinutes = differenceInTime.TotalMinutes;
                    if (differenceInMinutes < ApiConfiguration.MINIMUM_MINUTE_DIFFERENCE)
                    {
                        AdobeSignDiagnosticsService.LogMessage(String.Format("Its too early to trigger the timer job again due to time difference is {0} minutes ", differenceInMinutes));
                        return;
                    }
                }
            }
            foreach (SPSite site in webApp.Sites)
            {
                try
                {
                    if (site.Features[new Guid(Constants.ADOBE_SIGN_FEATURE_GUID)] != null)
                    {
                        using (SPWeb rootWeb = site.RootWeb)
                        {
                            AdobeSignDiagnosticsService.LogMessage(String.Format("Timer job is running on this site  : {0}", rootWeb.Url));
                            AgreementManager agreementManager = new AgreementManager(rootWeb);
                            List<AgreementItem> agreementItemList = agreementManager.GetAllAgreementsWhoseStatusIsNotFinal();
                            if (agreementItemList != null && agreementItemList.Count > 0)
                            {
                                AdobeSignDiagnosticsService.LogMessage(String.Format("Fetched the list of agreements in site whose status is not final {0} and agreemnts count is {1} ", rootWeb.Url, agreementItemList.Count));
                               updateStatus(agreementManager, agreementItemList, rootWeb);
                            } else
                            {
                                AdobeSignDiagnosticsService.LogMessage(String.Format("Agreement list is empty in this site collection or all the agreements have been signed"));
                            }
                        } 
                   
                    }
                }
                finally
                {
                    // Every SPSite from webApp.Sites is disposed here, whether or not the feature
                    // was active or its refresh failed.
                    site.Dispose();
                }
            }
            
        }

        //This method wil update all the values associated with the agreement in Adobe Sign Agreement List when the OOB timer is triggered
        private void updateStatus(AgreementManager agreementManager, List<AgreementItem> agreementItemList, SPWeb rootWeb)
        {
            // Each agreement's SiteId names the web it came from; that web is opened in the root
            // web's site collection and disposed after its update.
            AdobeSignDiagnosticsService.LogMessage(String.Format("Iterating list items in agreement list in site : {0}", rootWeb.Url));
            foreach (AgreementItem agreementItem in agreementItemList)
            {
                // An empty or malformed SiteId makes new Guid throw, and a deleted web makes OpenWeb
                // throw; the error is logged and the loop goes on with the next agreement.
                try
                {
                    using (SPWeb currentWeb = rootWeb.Site.OpenWeb(new Guid(agreementItem.SiteId)))
                    {
                        AgreementUtils.UpdateAgreement(rootWeb, currentWeb, agreementItem, false);
                    }
                }
                catch (Exception ex)
                {
                    AdobeSignDiagnosticsService.LogError(String.Format("Error in updating agreement with external id {0} of site {1}. {2}", agreementItem.ExternalId, agreementItem.SiteId, ex.Message));
                }
            }
        }
    }
}
