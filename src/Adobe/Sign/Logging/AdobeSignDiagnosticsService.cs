/*
 * Writes the add-in's log lines through SharePoint's diagnostics (ULS) service. The service has one
 * area, named after the company, with an INFO and an ERROR category numbered by CategoryId.
 * LogMessage traces at Medium severity and LogError at Unexpected.
 */
using System.Collections.Generic;
using Adobe.Sign.Utils;
using Microsoft.SharePoint.Administration;

namespace Adobe.Sign.Logging
{
    public class AdobeSignDiagnosticsService : SPDiagnosticsServiceBase
    {
        private static AdobeSignDiagnosticsService local;

        public AdobeSignDiagnosticsService() : base(Constants.COMPANY_NAME + " Logging Service", SPFarm.Local)
        {
        }

        /// <summary>
        /// The one instance of this process, made on first use.
        /// </summary>
        public static AdobeSignDiagnosticsService Local
        {
            get { return local ?? (local = new AdobeSignDiagnosticsService()); }
        }

        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            yield return new SPDiagnosticsArea(Constants.COMPANY_NAME, new List<SPDiagnosticsCategory>
            {
                new SPDiagnosticsCategory(CategoryId.INFO.ToString(), TraceSeverity.Medium, EventSeverity.Information),
                new SPDiagnosticsCategory(CategoryId.ERROR.ToString(), TraceSeverity.Unexpected, EventSeverity.Error)
            });
        }

        public static void LogMessage(string message)
        {
            Write(CategoryId.INFO, TraceSeverity.Medium, message);
        }

        public static void LogError(string message)
        {
            Write(CategoryId.ERROR, TraceSeverity.Unexpected, message);
        }

        private static void Write(CategoryId categoryId, TraceSeverity severity, string message)
        {
            SPDiagnosticsCategory category = Local.Areas[Constants.COMPANY_NAME].Categories[categoryId.ToString()];
            Local.WriteTrace((uint)categoryId, category, severity, message);
        }
    }
}
