/*
 * Registers and deletes the status-update timer job on the web application of a site collection.
 * One job serves every site collection of the web application, so registering replaces a job of
 * the same name and the feature receiver deletes it only when no other site collection still has
 * the feature. The job runs daily between the ApiConfiguration TIMER_JOB_BEGIN and END bounds.
 */
using System;
using Adobe.SharePoint.TimerService;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Logging;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Adobe.SharePoint.Feature
{
    public class TimerJobUtils
    {
        public static void registerTimerJob(SPSite site)
        {
            deleteTimerJob(site);
            TimerJob timerJob = new TimerJob(Constants.TIMER_JOB_NAME, site.WebApplication);
            SPDailySchedule schedule = new SPDailySchedule();
            schedule.BeginHour = ApiConfiguration.TIMER_JOB_BEGIN_HOUR;
            schedule.BeginMinute = ApiConfiguration.TIMER_JOB_BEGIN_MINUTE;
            schedule.BeginSecond = ApiConfiguration.TIMER_JOB_BEGIN_SECOND;
            schedule.EndHour = ApiConfiguration.TIMER_JOB_END_HOUR;
            schedule.EndMinute = ApiConfiguration.TIMER_JOB_END_MINUTE;
            schedule.EndSecond = ApiConfiguration.TIMER_JOB_END_SECOND;
            timerJob.Schedule = schedule;
            timerJob.Update();
            AdobeSignDiagnosticsService.LogMessage(string.Format("Registered timer job {0} on {1}", Constants.TIMER_JOB_NAME, site.Url));
        }

        public static void deleteTimerJob(SPSite site)
        {
            foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
            {
                if (job.Name == Constants.TIMER_JOB_NAME)
                {
                    job.Delete();
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Deleted timer job {0}", Constants.TIMER_JOB_NAME));
                }
            }
        }

        /// <summary>
        /// True when a site collection other than this one has the feature activated.
        /// </summary>
        public static bool IsFeatureActivatedOnMultipleSiteCollection(SPSite site)
        {
            foreach (SPSite otherSite in site.WebApplication.Sites)
            {
                using (otherSite)
                {
                    if (otherSite.ID != site.ID && otherSite.Features[new Guid(Constants.ADOBE_SIGN_FEATURE_GUID)] != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
