/*
 * Runs an action while SharePoint shows its long-operation wait page, then redirects the browser.
 * DoInSPLongOperationContext requires the current request to be handled by an ASP.NET Page. It
 * applies the optional leading and trailing HTML, calls Begin, runs the action, and calls End with
 * the redirect URL and query parameter; the using block disposes the operation afterwards.
 */
using Microsoft.SharePoint;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Adobe.Sign.Utils
{
    internal class SPLongOperationUtils
    {
        public static void DoInSPLongOperationContext(SPLongOperationExecutionParams executionParams, Action action)
        {
            if (HttpContext.Current.CurrentHandler is Page)
            {
                using (SPLongOperation longOperation = new SPLongOperation((HttpContext.Current.CurrentHandler as Page)))
                {
                    // Null or empty values are not assigned, so the operation keeps its own
                    // default text for that part.
                    if (!string.IsNullOrEmpty(executionParams.LeadingHtml))
                    {
                        longOperation.LeadingHTML = executionParams.LeadingHtml;
                    }
                    if (!string.IsNullOrEmpty(executionParams.TrailingHtml))
                    {
                        longOperation.TrailingHTML = executionParams.TrailingHtml;
                    }

                    longOperation.Begin();

                    // A null action still shows the wait page and still performs the redirect.
                    if (action != null)
                    {
                        action();
                    }
                    // End runs only when the action returns normally; an exception from the action
                    // skips the redirect and propagates once the using block has disposed the
                    // operation.
                    longOperation.End(executionParams.RedirectUrl, Microsoft.SharePoint.Utilities.SPRedirectFlags.UseSource | Microsoft.SharePoint.Utilities.SPRedirectFlags.Static | Microsoft.SharePoint.Utilities.SPRedirectFlags.Trusted, HttpContext.Current, executionParams.QueryParameter);
                }
            }
            else
            {
                throw new System.ApplicationException("Couldn't find a host page!");
            }
        }

        /// <summary>
        /// Carries the wait-page HTML and the redirect target; any of its properties may be left
        /// null.
        /// </summary>
        public class SPLongOperationExecutionParams
        {
            public String LeadingHtml { get; set; }
            public String TrailingHtml { get; set; }
            public String RedirectUrl { get; set; }
            public String QueryParameter { get; set; }
        }

    }
}
